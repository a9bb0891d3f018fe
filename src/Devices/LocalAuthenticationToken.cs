/*
 * Token record carrying a nullable, settable username and password pair.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Remote2ControlLib.Devices;

public record LocalAuthenticationToken : AuthenticationToken
{
    public string? Username { get; set; }
    public string? Password { get; set; }


}
