/*
 * Token record carrying one nullable, settable identity token string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Remote2ControlLib.Devices;

public record OidcAuthenticationToken : AuthenticationToken
{
    public string? IdentityToken { get; set; }
}
