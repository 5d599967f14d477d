/*
 * Settable client settings: a base URL or URL list, an API key, an insecure-HTTP flag, extra
 * headers, and timeouts that default to 30 seconds overall and 5 seconds for connecting.
 */
namespace Tenon.Auth;
 
public sealed class TenonAuthClientOptions {
    public string? BaseUrl { get; set; }
    public IList<string> BaseUrls { get; set; } = new List<string>();
    public string? ApiKey { get; set; }
    public bool AllowInsecureHttp { get; set; }
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
    public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(5);
    public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
}
