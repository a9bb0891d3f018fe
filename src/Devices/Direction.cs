/*
 * Defines the two directions a device can take: input or output.
 */
namespace Remote2ControlLib.Devices;

public enum Direction{
	Input,Output
}
