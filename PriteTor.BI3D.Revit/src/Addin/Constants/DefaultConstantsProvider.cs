namespace PriteTor.BI3D.Revit.Addin.Constants
{
    /// <summary>
    /// The product's constants.
    /// </summary>
    internal class DefaultConstantsProvider : IConstantsProvider
    {
        public string ProductId => "3dbi-for-revit";
        /// <summary>
        /// The product's page, where a licence is bought.
        /// </summary>
        public string PurchaseUrl => "https://northbridge.example/project/3dbi-for-revit";
        /// <summary>
        /// A folder beside the add-in.
        /// </summary>
        public string ViewerAndExamplesFolderName => "ViewerAndExamples";
        public string TrialKey => "TRIAL";
    }
}
