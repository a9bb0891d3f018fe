/*
 * Empty base record from which the local and OIDC token records derive.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Remote2ControlLib.Devices;

public record AuthenticationToken
{
}
