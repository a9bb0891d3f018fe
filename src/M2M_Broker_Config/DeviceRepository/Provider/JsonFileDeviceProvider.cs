/*
 * Stores the device repository as JSON in a single file at DbPath, under the fixed provider Id
 * "LOCAL". Load and save route file I/O through the virtual readAsync and writeAsync hooks. The
 * encrypted subclass overrides those hooks to pass the same JSON through a CryptoHelper, so
 * serialization stays shared.
 */
using Newtonsoft.Json;
using M2M_Broker_Config.DeviceRepository;
using M2M_Broker_Config.Models;

namespace M2M_Broker_Config.DeviceRepository.Provider;

public class JsonFileDeviceProvider: IDeviceRepositoryProvider {
	public String DbPath { get; set; }

	public String Id { get; } = "LOCAL";

	public JsonFileDeviceProvider(String dbPath) {
		DbPath = dbPath;
	}

	public async Task<Models.DeviceRepository> LoadAsync() {
		// When deserialization yields null, an empty repository is returned instead.
		return FromJson(await readAsync(DbPath).ConfigureAwait(false)) ?? new Models.DeviceRepository { };
	}

	public async Task<bool> SaveAsync(Models.DeviceRepository repo) {
		// Creates the parent directory first so the write does not fail on a missing folder.
		var parent = Directory.GetParent(DbPath);
		if (!parent.Exists) {
			parent.Create();
		}
		var json = ToJson(repo);
		await writeAsync(json).ConfigureAwait(false);
		return true;
	}

	public static String ToJson(Models.DeviceRepository repo) {
		return JsonConvert.SerializeObject(repo);
	}

	public static Models.DeviceRepository? FromJson(String json) {
		return JsonConvert.DeserializeObject<Models.DeviceRepository>(json);
	}

	protected virtual async Task<String> readAsync(String path) {
		return await File.ReadAllTextAsync(DbPath).ConfigureAwait(false);
	}

	protected virtual async Task writeAsync(String json) {
		await File.WriteAllTextAsync(DbPath, json).ConfigureAwait(false);
	}
}

public class EncryptedFileDeviceProvider: JsonFileDeviceProvider {
	private readonly CryptoHelper cryptoHelper;

	public EncryptedFileDeviceProvider(String dbPath, CryptoHelper crypto) : base(dbPath) {
		cryptoHelper = crypto;
	}

	protected override async Task writeAsync(String json) {
		// Runs file creation and synchronous encryption on a thread-pool thread. File.Create
		// truncates any existing file before the encrypted JSON is written.
		await Task.Run(() => {
			var fs = File.Create(DbPath);
			cryptoHelper.Encrypt(fs, json);
		}).ConfigureAwait(false);
	}

	protected override async Task<String> readAsync(String path) {
		// Decrypts the file stream on a thread-pool thread and returns the plain JSON for
		// FromJson.
		return await Task.Run(() => {
			using var fs = File.OpenRead(DbPath);
			return cryptoHelper.Decrypt(fs);
		}).ConfigureAwait(false);
	}
}
