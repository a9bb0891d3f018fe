/*
 * Message-only exception, distinct by its type alone from a plain Exception.
 */
namespace Remote2ControlLib.Services;

public class NoDevicesFoundException(string message) : Exception(message)
{
}
