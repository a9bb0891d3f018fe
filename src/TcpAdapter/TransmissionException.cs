/*
 * Exception with a message and an optional inner exception that caused it.
 */
namespace Remote2ControlLib.TcpAdapter;

public class TransmissionException(string message, Exception? innerException) : Exception(message, innerException)
{
}
