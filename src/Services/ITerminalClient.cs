/*
 * Contracts for a terminal client that runs commands either callback-style through IAsyncResult or
 * as tasks yielding an exit status, error text and result text.
 */
using System.Threading.Tasks;
using System;


namespace Remote2ControlLib.Services;

public interface ICommand {
	int? ExitStatus { get; }
	String Error { get; }
	String Result { get; }
}

public interface ITerminalClient {

	bool IsConnected { get; }

	void Connect();

	public IAsyncResult RunAsync(String commandS, AsyncCallback? callback = default(AsyncCallback));

	public Task<ICommand> RunCommandAsync(String commandS);

}
