/*
 * Exposes four fixed string settings as read-only properties for other components to read.
 */
namespace PriteTor.BI3D.Revit.Common
{
    public interface IConstantsProvider
    {
        string ProductId { get; }
        string PurchaseUrl { get; }
        string ViewerAndExamplesFolderName { get; }
        string TrialKey { get; }
    }
}
