/*
 * Exposes four read-only strings: product id, purchase URL, a folder name and a trial key.
 */
namespace PriteTor.BI3D.Revit.Addin.Constants
{
    interface IConstantsProvider
    {
        string ProductId { get; }
        string PurchaseUrl { get; }
        string ViewerAndExamplesFolderName { get; }
        string TrialKey { get; }
    }
}
