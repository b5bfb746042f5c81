using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using PriteTor.BI3D.Revit.Addin.Storage;
using PriteTor.BI3D.Revit.Core;

namespace PriteTor.BI3D.Revit.Addin.Auth
{
    /// <summary>
    /// Gets licence tokens from the licence server and checks them: a token is a JWT that the
    /// licence issuer signed for this machine and this product.
    /// </summary>
    internal class DefaultAuthProvider : IAuthProvider
    {
        private const string LICENSE_SERVER_URL = "https://northbridge.example/api/licenses/token";
        /// <summary>
        /// An environment variable that points the add-in at another licence server.
        /// </summary>
        private const string LICENSE_SERVER_URL_VARIABLE = "PRITETOR_BI3D_LICENSE_SERVER_URL";
        /// <summary>
        /// The modulus of the licence issuer's RSA public key; its exponent is 65537.
        /// </summary>
        private const string ISSUER_PUBLIC_KEY_MODULUS = "iij9/oJmndIAhPRTUynQkiS45Bg/+AvMwZWjBcuj/gpvS6oZUH6u1sPqcvo3fBFRJmxz37zHoicBeS0Qx8J3Bvjy1ZAR9d1qHGMqc45G+UAKgA7WPlCpb2awi+ZmQ2R+0Q0oPjITljthk8IiKoAcAShZnU+PtUjoNO1xPqzveMDD2AywcBsO5muK73+fMTRQ2O6uTGsgbe2ZOk4izcRyquVVxdhek+Huby9CbUZIOfopSvOGAl1zs8H3odTkw+kifxdZlXPmrINy/f2VNPCJ4rgcFNeahEeWyDmIfWjJnWNoP7fyOs+M+ftIYISXRrP9TS1TKIZCvGJbb1dB42orAw==";
        private const string CLAIM_MUID = "muid";
        private const string CLAIM_PRODUCT_ID = "productId";
        private const string CLAIM_TRIAL = "trial";
        private const string CLAIM_LICENSE_TYPE = "licenseType";

        private readonly string productId;
        private readonly IMuidProvider muidProvider;
        private readonly IGlobalStore globalStore;

        public DefaultAuthProvider(string productId, IMuidProvider muidProvider, IGlobalStore globalStore)
        {
            this.productId = productId;
            this.muidProvider = muidProvider;
            this.globalStore = globalStore;
        }

        /// <summary>
        /// Posts the key, the product and the machine id to the licence server, which answers with
        /// {"token": ...}. Key and token are stored only when the token validates.
        /// </summary>
        public bool TryUpdateToken(string key)
        {
            try
            {
                string url = Environment.GetEnvironmentVariable(LICENSE_SERVER_URL_VARIABLE) ?? LICENSE_SERVER_URL;
                var request = new JObject
                {
                    ["key"] = key,
                    ["productId"] = productId,
                    ["muid"] = muidProvider.GetMuid(),
                };
                using var client = new HttpClient();
                using var response = client.PostAsync(url, new StringContent(request.ToString(), Encoding.UTF8, "application/json")).Result;
                if (!response.IsSuccessStatusCode) return false;

                string? token = JObject.Parse(response.Content.ReadAsStringAsync().Result)["token"]?.ToString();
                if (!ValidateToken(token!)) return false;

                globalStore.SetKey(key);
                globalStore.SetToken(token!);
                return true;
            }
            catch (Exception)
            {
                // No server or a bad answer.
                return false;
            }
        }

        public bool ValidateToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return false;
            try
            {
                var parameters = new TokenValidationParameters
                {
                    IssuerSigningKey = new RsaSecurityKey(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(ISSUER_PUBLIC_KEY_MODULUS),
                        Exponent = [1, 0, 1],
                    }),
                    RequireSignedTokens = true,
                    RequireExpirationTime = true,
                    ValidateLifetime = true,
                    ValidateIssuer = false,
                    ValidateAudience = false,
                };
                var principal = new JwtSecurityTokenHandler().ValidateToken(token, parameters, out _);
                return principal.FindFirst(CLAIM_MUID)?.Value == muidProvider.GetMuid()
                    && principal.FindFirst(CLAIM_PRODUCT_ID)?.Value == productId;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsTrial(string token)
        {
            return bool.TryParse(ReadClaim(token, CLAIM_TRIAL), out bool trial) && trial;
        }

        public int LicenseTypeInt(string token)
        {
            return int.TryParse(ReadClaim(token, CLAIM_LICENSE_TYPE), out int licenseType) ? licenseType : 0;
        }

        /// <summary>
        /// Reads without validating; null when there is no readable token.
        /// </summary>
        private static string? ReadClaim(string token, string claimType)
        {
            try
            {
                return new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == claimType)?.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
