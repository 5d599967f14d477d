#:project ../src/Tenon.Auth.csproj
#:property PublishAot=false
// Starts user 1's second step on a new device against the stand-in, then completes it with the code typed in.
using Tenon.Auth;

var client = new TenonAuthClient(new() { BaseUrl = "http://127.0.0.1:5080", ApiKey = "stub-key", AllowInsecureHttp = true });
var step = await client.StartSecondStepAsync(Guid.Parse("00000000-0000-0000-0000-000000000001"), "new-device");
Console.WriteLine(step);
Console.Write("Code: ");
Console.WriteLine(await client.CompleteSecondStepAsync(step.ChallengeId!.Value, Console.ReadLine()));
