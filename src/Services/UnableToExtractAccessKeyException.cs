/*
 * Message-only exception; it adds nothing to Exception but its type.
 */
namespace Remote2ControlLib.Services;

public class UnableToExtractAccessKeyException(string message) : Exception(message)
{
}
