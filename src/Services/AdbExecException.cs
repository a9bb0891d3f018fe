/*
 * Exception that carries only a message and adds no members.
 */
namespace Remote2ControlLib.Services;

public class AdbExecException(string message) : Exception(message)
{
}
