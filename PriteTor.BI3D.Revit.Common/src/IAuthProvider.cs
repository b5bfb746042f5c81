/*
 * Declares the checks that callers run on a string key or token: update, validate, trial status
 * and a numeric license type.
 */
namespace PriteTor.BI3D.Revit.Common
{
    public interface IAuthProvider
    {
        bool TryUpdateToken(string key);
        bool ValidateToken(string token);
        bool IsTrial(string token);
        int LicenseTypeInt(string token);
    }
}
