/*
 * End-to-end tests that launch the built sync program as a child dotnet process against a stub
 * server process, then check what it printed and what the stub's scanner now stores for each
 * shared credential. Each test creates a Stub, which picks a loopback port, writes its own copy of
 * data.json with the scanner URL rewritten to that port, and starts Servers.dll. Run then writes
 * an appsettings.json into a fresh temp directory and runs the program there with the given
 * arguments and standard input. Assertions read results back through Stub.Password or
 * Stub.Credential, and disposing the Stub kills the server.
 */
using Dratanor.Authentication;
using Dratanor.Authentication.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Dratanor.SS.InsightVM.Tests
{
    /// <summary>
    /// Runs the built program as its users do, in a working directory of its own, against the
    /// replacement servers of stubs/Servers; each test gets servers, and so credentials, of its own.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// Test output directory; the program, Servers.dll and data.json are all loaded from here.
        /// </summary>
        private static readonly string Bin = AppContext.BaseDirectory;

        [Fact]
        public async Task CredentialIdsGetTheVaultPasswords()
        {
            using var stub = new Stub();
            // The ids go in one comma-separated argument, so "11,12" asks for two credentials in a
            // single run.
            var output = Run(stub.Url + "/vault", ["--credentialid", "11,12"]);

            Assert.Contains("[id=11] has been successfully synchronized", output);
            Assert.Contains("[id=12] has been successfully synchronized", output);
            Assert.Equal("Vault-Linux-2026", await stub.Password(11));
            var oracle = await stub.Credential(12);
            // The whole credential is read here so the test can also check that the sid field is
            // still ORCL after the password is replaced.
            Assert.Equal("Vault-Oracle-2026", (string)oracle["account"]["password"]);
            Assert.Equal("ORCL", (string)oracle["account"]["sid"]);
        }

        [Fact]
        public async Task SiteIdSyncsEveryCredentialOfTheSite()
        {
            using var stub = new Stub();
            Run(stub.Url + "/vault", ["--siteid", "5"]);

            Assert.Equal("Vault-Linux-2026", await stub.Password(11));
            Assert.Equal("Vault-Oracle-2026", await stub.Password(12));
            // Site 5 includes id 13, but its vault secret cannot be fetched (see the last test),
            // so id 13 must keep its old password.
            Assert.Equal("old-windows", await stub.Password(13));
        }

        [Fact]
        public async Task NoArgumentsAsksForKeyAndIds()
        {
            using var stub = new Stub();
            // With no arguments the program prompts on standard input: the first line gives the
            // key and the second the ids. The trailing newline completes the second read.
            var output = Run(stub.Url + "/vault", [], "--credentialid\n11\n");

            Assert.Contains("Enter Ids", output);
            Assert.Equal("Vault-Linux-2026", await stub.Password(11));
        }

        [Fact]
        public async Task PlatformSignInSyncsThroughTheBrokersVault()
        {
            using var stub = new Stub();
            var output = Run(stub.Url + "/platform", ["--credentialid", "11"]);

            // The /platform path makes the program sign in on the platform first, yet the password
            // must still come from the vault and land on the scanner.
            Assert.Contains("Using platform token", output);
            Assert.Equal("Vault-Linux-2026", await stub.Password(11));
        }

        [Fact]
        public async Task TypedClientRegistrationSyncs()
        {
            using var stub = new Stub();
            // Only SkipSSLVerification differs from the credential-id test. The stub serves plain
            // http, so the sync has to succeed with the flag on as well.
            Run(stub.Url + "/vault", ["--credentialid", "11"], skipSslVerification: true);

            Assert.Equal("Vault-Linux-2026", await stub.Password(11));
        }

        [Fact]
        public async Task LibrarySignsInOnThePlatform()
        {
            using var stub = new Stub();
            var client = new HttpClient();
            var service = new AuthenticationService(client);
            var user = await service.AuthenticateAsync(new AuthenticationModel { ServerURL = stub.Url + "/platform", UserName = "syncuser", Password = "Vault#Pass1" });
            // A normal user's platform sign-in must report the broker's vault URL and must leave
            // no Authorization header on the caller's HttpClient.
            Assert.Equal(stub.Url + "/vault", user.VaultURL);
            Assert.False(client.DefaultRequestHeaders.Contains("Authorization"));

            var model = new AuthenticationModel { ServerURL = stub.Url + "/platform", UserName = "svc-sync", Password = "Svc#Secret1", IsServiceUser = true };
            // As a service user, the same service must return a token, an expiry in the future and
            // IsPlatformLogin set, with no error.
            var result = await service.AuthenticateAsync(model);

            Assert.Null(result.Error);
            Assert.NotEmpty(result.Token);
            Assert.True(result.TokenExpiration > DateTime.UtcNow);
            Assert.True(result.IsPlatformLogin);

            // The same model is reused with only the password changed, so the error message has to
            // name both the user and the server URL.
            model.Password = "wrong";
            Assert.Equal($"Unable to authenticate user svc-sync on server {stub.Url}/platform", (await service.AuthenticateAsync(model)).Error);
        }

        [Fact]
        public async Task InvalidInputChangesNothing()
        {
            using var stub = new Stub();

            // Each run should stop with its own message: a non-numeric id, an unknown option, and
            // an empty SS_BaseUrl. The final check proves none of them wrote to the scanner.
            Assert.Contains("Provide valid siteid or credentialid", Run(stub.Url + "/vault", ["--credentialid", "11,x"]));
            Assert.Contains("Unknown key: --userid", Run(stub.Url + "/vault", ["--userid", "11"]));
            Assert.Contains("Configure all required details in config file.", Run("", ["--credentialid", "11"]));
            Assert.Equal("old-linux", await stub.Password(11));
        }

        [Fact]
        public async Task FailedSignInsAreReported()
        {
            using var stub = new Stub();

            // A wrong password in AuthString makes the platform sign-in fail, and the program
            // reports this as a failed server status check. An unknown path fails earlier, as an
            // invalid server URL.
            Assert.Contains("Failed to verify server status", Run(stub.Url + "/platform", ["--credentialid", "11"], password: "wrong"));
            var result = await new AuthenticationService(new HttpClient()).AuthenticateAsync(new AuthenticationModel { ServerURL = stub.Url + "/nowhere" });
            Assert.Equal($"Invalid Server URL {stub.Url}/nowhere", result.Error);
            Assert.Equal("old-linux", await stub.Password(11));
        }

        [Fact]
        public async Task MissingVaultSecretDoesNotStopTheNextId()
        {
            using var stub = new Stub();
            // Id 13 is listed first so its failure happens before id 11. The run must log the
            // error and go on to sync 11.
            var output = Run(stub.Url + "/vault", ["--credentialid", "13,11"]);

            Assert.Contains(@"Unable to fetch secret from Secret server [\Windows Admin]", output);
            Assert.Contains("[id=11] has been successfully synchronized", output);
            Assert.Equal("old-windows", await stub.Password(13));
        }

        /// <summary>
        /// Writes appsettings.json with an AuthString made by DecryptionEngine's own key and IV, runs
        /// the program with standard input fed and closed, and returns what it printed.
        /// </summary>
        private static string Run(string serverUrl, string[] args, string input = "", bool skipSslVerification = false, string password = "Vault#Pass1")
        {
            // The key comes from DecryptionEngine.GenerateAesKey and the IV from GenerateIV, so
            // the program can decrypt AuthString with its own values. AuthString is the base64 of
            // a CBC-encrypted JSON object that maps the user to a password.
            using var aes = Aes.Create();
            aes.Key = DecryptionEngine.GenerateAesKey();
            var login = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Dictionary<string, string> { { "syncuser", password } }));
            var settings = new
            {
                AppSettings = new
                {
                    SS_BaseUrl = serverUrl,
                    // Required; replaced by the url field of the vault's API-account secret.
                    InsightVM_BaseUrl = "http://127.0.0.1:5080/scanner",
                    InsightVM_API_User_SecretId = 1,
                    SkipSSLVerification = skipSslVerification,
                    AuthString = Convert.ToBase64String(aes.EncryptCbc(login, DecryptionEngine.GenerateIV()))
                }
            };
            // Each run gets a new temp directory as its working directory, so it reads only the
            // appsettings.json written here.
            var directory = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(directory, "appsettings.json"), JsonConvert.SerializeObject(settings));

            var process = Start(directory, [Path.Combine(Bin, "Dratanor.SS.InsightVM.dll"), .. args]);
            // Input is written and then closed, so any read past the supplied lines sees end of
            // input instead of waiting. Standard output is read to the end before WaitForExit.
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        private static Process Start(string directory, string[] args)
        {
            return Process.Start(new ProcessStartInfo("dotnet", args) { WorkingDirectory = directory, RedirectStandardInput = true, RedirectStandardOutput = true });
        }

        /// <summary>
        /// The replacement servers as a child process on a free loopback port, with a copy of their
        /// data whose scanner URL points at that port.
        /// </summary>
        private sealed class Stub : IDisposable
        {
            public readonly string Url;
            private readonly Process process;

            public Stub()
            {
                // Port 0 lets the OS choose a free port. The port is read and the listener stopped
                // so that Servers.dll can bind it.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                var directory = Directory.CreateTempSubdirectory().FullName;
                var data = Path.Combine(directory, "data.json");
                // Every scanner address in the copied data is rewritten to this stub's URL, so the
                // URL the program takes from the vault's API-account secret reaches this server.
                File.WriteAllText(data, File.ReadAllText(Path.Combine(Bin, "data.json")).Replace("http://127.0.0.1:5080", Url));
                process = Start(directory, [Path.Combine(Bin, "Servers.dll"), "--urls", Url, "--data", data]);
                // Blocks until the server reports that it is listening. The loop also ends if the
                // server's output closes first.
                while (process.StandardOutput.ReadLine() is string line && !line.Contains("Now listening on"))
                {
                }
                // Keeps draining the server's output in the background so a full pipe cannot block
                // it. The task is deliberately discarded.
                _ = process.StandardOutput.ReadToEndAsync();
            }

            public async Task<JToken> Credential(int id)
            {
                using var client = new HttpClient();
                // Reads the credential straight from the scanner with Basic auth, bypassing the
                // program under test.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("ivm-api:Ivm#Api1")));
                return JToken.Parse(await client.GetStringAsync($"{Url}/scanner/api/3/shared_credentials/{id}"));
            }

            public async Task<string> Password(int id)
            {
                return (string)(await Credential(id))["account"]["password"];
            }

            public void Dispose()
            {
                // Kill(true) ends the whole process tree, and WaitForExit returns only once the
                // server is gone.
                process.Kill(true);
                process.WaitForExit();
            }
        }
    }
}
