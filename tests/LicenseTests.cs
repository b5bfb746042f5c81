/*
 * Covers the licence paths: activating a key the server refuses, exporting without a licence, and
 * telling tokens the issuer signed from others. The first two tests drive the reducer with JSON
 * actions through TestServices.Reduce and check the states it returns. The third calls the auth
 * provider directly with tokens built in the test.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using PriteTor.BI3D.Revit.Addin.Auth;
using PriteTor.BI3D.Revit.Addin.Dialogs;
using PriteTor.BI3D.Revit.Addin.Storage;
using PriteTor.BI3D.Revit.Core;
using Xunit;

public class LicenseTests
{
    [Fact]
    public void ActivatingAKeyThatTheServerRefusesStoresNothing()
    {
        using var server = new RefusingLicenseServer();
        // This is set before the services are built, so the activation request goes to the
        // refusing server, which counts the requests it gets.
        Environment.SetEnvironmentVariable("PRITETOR_BI3D_LICENSE_SERVER_URL", server.Url);
        var services = TestServices.Build();

        var states = TestServices.Reduce(services.GetRequiredService<IReduxReducer>(), """{"type": "ACTIVATE_KEY", "payload": {"key": "ABCD-1234"}}""");

        // A single request means there was no retry. The single state carries the refusal, and
        // neither the key nor a token reaches the global store.
        Assert.Equal(1, server.RequestCount);
        Assert.Contains("refused", (string)Assert.Single(states)["message"]);
        var globalStore = services.GetRequiredService<IGlobalStore>();
        Assert.Equal((null, null), (globalStore.GetKey(), globalStore.GetToken()));
    }

    [Fact]
    public void AnExportWithoutAValidLicenceRaisesNoEventAndTellsThePage()
    {
        string folder = TestServices.NewTempFolder();
        var model = new TestModel(folder);

        var states = TestServices.Reduce(TestServices.Build().GetRequiredService<IReduxReducer>(), """{"type": "EXPORT"}""");
        // The export events the reducer raised are run against the model's view, with a target
        // file in the temp folder, so any written file would appear there.
        TestServices.RunRaisedEvents(model.View, Path.Combine(folder, "Building.3dbi"));

        Assert.Contains("no valid licence", (string)Assert.Single(states)["message"]);
        // TestModel only sets paths and writes nothing itself, so any file in the folder could
        // only come from an export.
        Assert.Empty(Directory.GetFiles(folder));
    }

    [Fact]
    public void OnlyTokensThatTheIssuerSignedAreValid()
    {
        var services = TestServices.Build();
        var authProvider = services.GetRequiredService<IAuthProvider>();
        Claim[] claims =
        [
            new("muid", services.GetRequiredService<IMuidProvider>().GetMuid()),
            new("productId", "3dbi-for-revit"),
            new("trial", "true", ClaimValueTypes.Boolean),
            new("licenseType", "2", ClaimValueTypes.Integer),
        ];
        var handler = new JwtSecurityTokenHandler();
        // A fresh 2048-bit RSA key made in this run, so it is not the issuer's key.
        var otherKey = new SigningCredentials(new RsaSecurityKey(new RSACryptoServiceProvider(2048)), SecurityAlgorithms.RsaSha256);
        // Both tokens expire a day ahead, so expiry is not what rejects them.
        string otherwiseSigned = handler.WriteToken(new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddDays(1), signingCredentials: otherKey));
        string unsigned = handler.WriteToken(new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddDays(1)));

        Assert.False(authProvider.ValidateToken(otherwiseSigned));
        Assert.False(authProvider.ValidateToken(unsigned));
        Assert.False(authProvider.ValidateToken("not a token"));
        // The null-forgiving operator gets null past the nullable check; Assert.False passes only
        // if the method returns false rather than throwing.
        Assert.False(authProvider.ValidateToken(null!));
        // The claims are read without validation, as each .3dbi file's licence type is.
        Assert.Equal((true, 2), (authProvider.IsTrial(otherwiseSigned), authProvider.LicenseTypeInt(otherwiseSigned)));
        // A string that is not a token yields the defaults false and 0 instead of an exception.
        Assert.Equal((false, 0), (authProvider.IsTrial("not a token"), authProvider.LicenseTypeInt("not a token")));
    }
}
