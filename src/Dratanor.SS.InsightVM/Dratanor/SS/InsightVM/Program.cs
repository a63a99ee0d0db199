/*
 * Runs the console tool. It builds a host from appsettings.json and takes a mode and
 * comma-separated ids from the arguments or the console. It decrypts the stored credentials with
 * the machine-derived key and gets a Secret Server token, either from a platform login or from the
 * token endpoint. It then reads the InsightVM API user's secret and hands the ids to the sync
 * service. The static properties and the shared AppSettings instance hold the token, the InsightVM
 * credentials and the rewritten base URLs, and all of these are set here before the sync starts.
 */
using Dratanor.Authentication;
using Dratanor.SS.InsightVM.Client;
using Dratanor.SS.InsightVM.HttpHelper;
using Dratanor.SS.InsightVM.Model;
using Dratanor.SS.InsightVM.Service;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using SecretServer.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratanor.SS.InsightVM
{
    internal static class Program
    {
        /// <summary>
        /// Null until the server check succeeds; set from the platform login or from the token
        /// endpoint.
        /// </summary>
        public static string? SS_Token { get; set; }
        /// <summary>
        /// Both are filled from the Rapid7 API user's secret; if either is empty, the run stops
        /// before syncing.
        /// </summary>
        public static string? IV_UserName { get; set; }
        public static string? IV_Password { get; set; }

        private static async Task Main(string[] args)
        {            
            // Created outside the host so that Bind fills this very instance and the singleton
            // registration shares it. Later changes here to SS_BaseUrl and InsightVM_BaseUrl are
            // seen by whatever received it from the container.
            var appSettings = new AppSettings();
            // AddJsonFile is not optional, so a missing appsettings.json throws at Build, outside
            // the try block and before the exit prompt.
            var host = new HostBuilder()
            .ConfigureHostConfiguration(config =>
            {
                // Set the base path to the current directory
                config.SetBasePath(Directory.GetCurrentDirectory());

                // Add the appsettings.json file
                config.AddJsonFile("appsettings.json");
            })
            .ConfigureServices((context, services) =>
            {
                // Load configuration from appsettings.json
                context.Configuration.GetSection("AppSettings").Bind(appSettings);

                // Register the AppSettings as a singleton in DI container
                services.AddSingleton(appSettings);
                // True registers both services as typed clients whose HttpClient comes from the
                // client factory with the handler below. False lets the container build a new
                // HttpClient for each transient service.
                if (appSettings.SkipSSLVerification)
                {
                    services.AddHttpClient<IApiCaller, HttpClientApiCaller>()
                        .ConfigurePrimaryHttpMessageHandler(() =>
                        {
                            // Create the primary HttpMessageHandler with the platform's certificate validation
                            return new HttpClientHandler();
                        });

                    services.AddHttpClient<IAuthenticationService, AuthenticationService>()
                        .ConfigurePrimaryHttpMessageHandler(() =>
                        {
                            // Create the primary HttpMessageHandler with the platform's certificate validation
                            return new HttpClientHandler();
                        });
                }
                else
                {
                    services.AddTransient<HttpClient>();
                    services.AddTransient<IApiCaller, HttpClientApiCaller>();
                    services.AddTransient<IAuthenticationService, AuthenticationService>();
                }

                // One ApiClient serves the whole run, while each resolved sync service is a new
                // instance.
                services.AddSingleton<IApiClient, ApiClient>();
                services.AddTransient<ISecretSyncService, SecretSyncService>();
            })
            .Build();
            string key = string.Empty;
            string value = string.Empty;
            // With fewer than two arguments both values come from the console. A console key is
            // not lowercased, so it must be typed exactly as "--siteid" or "--credentialid" to
            // match the switch.
            if (args.Length < 2)
            {
                Console.WriteLine("Please enter required input arguments through console.");
                Console.WriteLine("Enter Key (--siteid or --credentialid)...");
                key = Console.ReadLine();

                Console.WriteLine("Enter Ids (id1,id2...)...");
                value = Console.ReadLine();
            }
            else
            {
                // Arguments past the second are ignored.
                key = args[0].ToLower();
                value = args[1];
            }

            try
            {
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {
                    // Input "12, 15" splits into "12" and " 15", which trim and parse to [12, 15].
                    // One bad entry, such as the empty one in "12,,15", ends the run.
                    string[] stringIds = value.Split(',');
                    int[] idArray = new int[stringIds.Length];

                    // validate input ids
                    for (int i = 0; i < stringIds.Length; i++)
                    {
                        if (!int.TryParse(stringIds[i].Trim(), out int intId))
                        {
                            Console.WriteLine("Provide valid siteid or credentialid");

                            // Returning inside the try still runs the finally, so the exit prompt
                            // appears.
                            return;
                        }

                        idArray[i] = intId;
                    }

                    // The mode key is only checked at the switch, so an unknown key still goes
                    // through decryption, login and the secret fetch first.
                    var secretSync = host.Services.GetRequiredService<ISecretSyncService>();
                    var apiCaller = host.Services.GetRequiredService<IApiCaller>();

                    // InsightVM_BaseUrl must be configured here even though the secret's url field
                    // replaces it below.
                    if (string.IsNullOrEmpty(appSettings.SS_BaseUrl) || string.IsNullOrEmpty(appSettings.AuthString) || string.IsNullOrEmpty(appSettings.InsightVM_BaseUrl) || appSettings.InsightVM_API_User_SecretId <= 0)
                    {
                        Console.WriteLine("Configure all required details in config file.");

                        return;
                    }

                    // Each call rescans the adapters; a null from either means no usable MAC was
                    // found.
                    byte[] key256 = DecryptionEngine.GenerateAesKey();
                    byte[] iv = DecryptionEngine.GenerateIV();

                    var userName = string.Empty;
                    var password = string.Empty;

                    if (key256 != null && iv != null)
                    {                        
                        // Decrypted text such as {"user":"pass"} gives user name "user" and
                        // password "pass". Extra members are ignored, and a decryption or JSON
                        // error lands in the catch below.
                        var decryptedCred = JsonConvert.DeserializeObject<Dictionary<string, string>>(DecryptionEngine.DecryptBytesToJson_Aes(appSettings.AuthString, key256, iv));
                        if (decryptedCred != null && decryptedCred.Any())
                        {
                            userName = decryptedCred.First().Key;
                            password = decryptedCred.First().Value;
                        }
                        else
                        {
                            Console.WriteLine("Unable to decrypt credentials");

                            return;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Could not generate keys for encryption");

                        return;
                    }

                    Console.WriteLine("Checking server status");
                    var configDetails = await apiCaller.CheckServerDetails(userName, password);
                    if (configDetails != null)
                    {
                        if (string.IsNullOrEmpty(configDetails.Error))
                        {
                            // A platform login replaces the configured Secret Server URL with the
                            // returned vault URL, which every later Secret Server call uses.
                            if (configDetails.IsPlatformLogin)
                            {
                                Console.WriteLine("Using platform token");
                                appSettings.SS_BaseUrl = configDetails.VaultURL;
                                SS_Token = configDetails.Token;
                            }
                            else
                            {
                                Console.WriteLine("Fetching token from Secret Server");
                                // Trimming joins base and endpoint with exactly one slash:
                                // ".../SecretServer/" and "/x" give ".../SecretServer/x".
                                SS_Token = await apiCaller.GetToken(new Uri(appSettings.SS_BaseUrl.TrimEnd('/') + "/" + Constants.SS_Token_Endpoint.TrimStart('/')), userName, Constants.SS_GrantType, password, appSettings.SS_Domain);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Failed to verify server status");
                            return;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Failed to verify server status");
                        return;
                    }

                    Console.WriteLine("Fetching required details from Secret Server");
                    // An empty response is not reported here; it leaves the InsightVM credentials
                    // unset, and the check below stops the run.
                    string secretCredentials = await apiCaller.Get($"{appSettings.SS_BaseUrl.TrimEnd('/')}/{Constants.SS_Secret_Endpoint.TrimStart('/')}/{appSettings.InsightVM_API_User_SecretId}", Constants.AuthorizationScheme.Bearer);
                    if (!string.IsNullOrEmpty(secretCredentials))
                    {
                        var secretData = JsonConvert.DeserializeObject<SecretServerSecretModel>(secretCredentials);

                        if (secretData != null)
                        {
                            // Slugs are matched exactly; a null FieldList throws into the catch
                            // below.
                            SecretServerSecretField usernameField = secretData.FieldList.Find(x => x.Slug == "username");
                            SecretServerSecretField passwordField = secretData.FieldList.Find(x => x.Slug == "password");
                            SecretServerSecretField urlField = secretData.FieldList.Find(x => x.Slug == "url");

                            // All three fields are required; if any is missing, nothing is copied.
                            if (usernameField != null && passwordField != null && urlField != null)
                            {
                                IV_UserName = usernameField.ItemValue;
                                IV_Password = passwordField.ItemValue;
                                appSettings.InsightVM_BaseUrl = urlField.ItemValue;
                            }
                        }
                    }
                    Console.WriteLine("Fetching required details from Secret Server is completed");
                    if (string.IsNullOrEmpty(IV_UserName) || string.IsNullOrEmpty(IV_Password) || string.IsNullOrEmpty(appSettings.InsightVM_BaseUrl))
                    {
                        Console.WriteLine("Create secret for Rapid7 API user into the Secret Server with valid url and credentials");

                        return;
                    }

                    switch (key) {
                        case "--siteid":
                            Console.WriteLine("Processing by SiteId...");
                            await secretSync.SyncSecretsBySiteId(idArray);
                            break;
                        case "--credentialid":
                            Console.WriteLine("Processing by CredentialId...");
                            await secretSync.SyncSecretsByCredentialId(idArray);
                            break;
                        default:
                            Console.WriteLine("Unknown key: " + key);
                            break;
                    }
                }
                else
                {
                    Console.WriteLine("Invalid input arguments");

                    return;
                }
            }
            catch (Exception ex)
            {
                // Only the message is printed; the stack trace is dropped.
                Console.WriteLine("An exception occurred: " + ex.Message);
            }
            finally
            {
                // Runs on every path inside the try, including the early returns, and keeps the
                // console open.
                Console.WriteLine("Press Enter to exit.");
                Console.ReadLine();
            }
        }
    }
}
