/*
 * Declares token handling: renewing a token from a key, validating a token, and reading from a
 * token whether it is a trial and its integer license type.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using PriteTor.BI3D.Revit.Addin.Constants;
using Newtonsoft.Json.Linq;

namespace PriteTor.BI3D.Revit.Addin.Auth
{
    interface IAuthProvider {
        bool TryUpdateToken(string key);
        bool ValidateToken(string token);
        bool IsTrial(string token);
        int LicenseTypeInt(string token);
    }
}
