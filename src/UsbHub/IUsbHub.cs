/*
 * Contract for attaching, detaching and listing USB devices by string Id, returning success flags.
 */
using System.Collections.Generic;
using Usbipd;
using Usbipd.Automation;
using System;

namespace Remote2ControlLib.UsbHub;

public interface IUsbHub {
	public bool attachDevice(String Id);

	public bool detachDevice(String Id);

	public ICollection<UsbDevice> listDevices();
}
