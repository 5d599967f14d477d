/*
 * Sends each call as JSON to a list of server base URLs in order and returns the "data" object of
 * the first usable answer, converted by the result type's From method. A URL is left for the next
 * one when it cannot be reached, times out or answers 5xx. The constructor fixes the URL list, the
 * auth header and the timeouts, and every public method goes through the one shared SendAsync.
 * When every URL fails, a TenonUnavailableException carries the last failure's reason.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Tenon.Auth.Internal;

namespace Tenon.Auth;

/// <summary>Asks a Tenon Auth server how a login's second step goes, failing over across its URLs.</summary>
public sealed class TenonAuthClient
{
    /// <summary>
    /// Kept in order, with BaseUrl first and then BaseUrls; duplicates stay in the list and are
    /// tried again.
    /// </summary>
    private readonly List<Uri> _urls = new();
    private readonly HttpClient _http;

    public TenonAuthClient(TenonAuthClientOptions options)
    {
        // OfType<string> drops null entries, so an unset BaseUrl is skipped; with no URLs at all,
        // every call throws TenonUnavailableException with Unreachable and sends nothing.
        foreach (var url in options.BaseUrls.Prepend(options.BaseUrl).OfType<string>())
        {
            var uri = new Uri(url.EndsWith('/') ? url : url + "/");
            if (uri.Scheme != Uri.UriSchemeHttps && !options.AllowInsecureHttp)
                throw new ArgumentException("Not an https URL: " + url, nameof(options));
            _urls.Add(uri);
        }
        // ConnectTimeout limits each connection attempt, and Timeout limits a whole request; an
        // expired Timeout surfaces as OperationCanceledException, which SendAsync counts as
        // Timeout.
        _http = new HttpClient(new SocketsHttpHandler { ConnectTimeout = options.ConnectTimeout }) { Timeout = options.Timeout };
        if (options.ApiKey != null) _http.DefaultRequestHeaders.Authorization = new("Bearer", options.ApiKey);
        // The bool result is ignored, so a header the collection refuses is dropped silently.
        foreach (var (name, value) in options.Headers) _http.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
    }

    public Task<SecondStep> StartSecondStepAsync(Guid userId, string deviceId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, "v1/second-step", new { userId, deviceId }, SecondStep.From, ct);

    /// <summary>A null code only asks for the challenge's status.</summary>
    public Task<SecondStepResult> CompleteSecondStepAsync(Guid challengeId, string? code, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"v1/second-step/{challengeId}", new { code }, SecondStepResult.From, ct);

    public Task<Verification> VerifyAsync(Guid challengeId, string code, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"v1/challenges/{challengeId}/verify", new { code }, Verification.From, ct);

    public Task<Recovery> RecoverAsync(Guid userId, string code, string deviceId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"v1/users/{userId}/recovery", new { code, deviceId }, Recovery.From, ct);

    public Task<RecoveryStatus> GetRecoveryStatusAsync(Guid userId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Get, $"v1/users/{userId}/recovery", null, RecoveryStatus.From, ct);

    /// <summary>
    /// Only this path escapes its argument, because deviceId is free text while the other path
    /// parts are Guids.
    /// </summary>
    public Task<DeviceCheck> CheckDeviceAsync(Guid userId, string deviceId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Get, $"v1/users/{userId}/devices/{Uri.EscapeDataString(deviceId)}", null, DeviceCheck.From, ct);

    /// <summary>Leaves a URL that is unreachable, times out or answers 5xx for the next; a 4xx throws.</summary>
    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, Func<JsonElement, T> from, CancellationToken ct)
    {
        // Starts as Unreachable so an empty URL list still gives a reason; each failure overwrites
        // it, so only the last URL's failure is reported.
        var reason = UnavailableReason.Unreachable;
        foreach (var url in _urls)
        {
            // A request message can be sent only once, so a fresh one with fresh JSON content is
            // built per URL; a POST that got a 5xx is therefore sent again to the next URL.
            using var request = new HttpRequestMessage(method, new Uri(url, path)) { Content = body == null ? null : JsonContent.Create(body) };
            try
            {
                // A cancelled ct propagates to the caller; only cancellations the caller did not
                // ask for, such as the HttpClient timeout, are caught below and fail over.
                using var response = await _http.SendAsync(request, ct);
                if (response.StatusCode >= HttpStatusCode.InternalServerError) { reason = UnavailableReason.ServerError; continue; }
                // Reached only for statuses below 500; a 4xx throws an HttpRequestException with
                // StatusCode set, which the filter below does not catch, so it leaves the loop and
                // reaches the caller.
                response.EnsureSuccessStatusCode();
                using var doc = await JsonDocument.ParseAsync(await response.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
                // The body must be an object with a "data" member; a parse error, or an exception
                // thrown by from, propagates instead of failing over.
                return from(JsonFields.Obj(doc.RootElement, "data"));
            }
            catch (HttpRequestException e) when (e.StatusCode is null) { reason = UnavailableReason.Unreachable; }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { reason = UnavailableReason.Timeout; }
        }
        throw new TenonUnavailableException(reason);
    }
}

/// <summary>No URL of the client could answer; Reason is the last one's failure.</summary>
public sealed class TenonUnavailableException(UnavailableReason reason)
    : Exception("Tenon Auth is unavailable: " + reason)
{
    public UnavailableReason Reason { get; } = reason;
}
