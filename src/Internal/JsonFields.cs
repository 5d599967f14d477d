/*
 * Extension readers that pull named properties out of a JsonElement. Each required reader throws a
 * FormatException naming the field when it is absent or of the wrong JSON kind, while its Opt twin
 * returns null instead. The Guid, time and enum readers all start from the string readers, so they
 * share those rules for missing fields.
 */
using System.Text.Json;

namespace Tenon.Auth.Internal;

internal static class JsonFields
{
    public static JsonElement Obj(this JsonElement j, string name)
    {
        // An absent property and a property holding some other kind, such as null or an array, are
        // both treated as missing.
        if (!j.TryGetProperty(name, out var e) || e.ValueKind != JsonValueKind.Object) throw Missing(name);
        return e;
    }

    public static JsonElement? OptObj(this JsonElement j, string name) =>
        j.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.Object ? e : null;

    public static string Str(this JsonElement j, string name) => j.OptStr(name) ?? throw Missing(name);

    public static string? OptStr(this JsonElement j, string name) =>
        j.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;

    /// <summary>
    /// Text that is present but not a valid GUID fails inside Guid.Parse, not through Missing.
    /// </summary>
    public static Guid Guid(this JsonElement j, string name) => System.Guid.Parse(j.Str(name));

    public static Guid? OptGuid(this JsonElement j, string name) =>
        j.OptStr(name) is { } s ? System.Guid.Parse(s) : null;

    public static int Int(this JsonElement j, string name) => j.OptInt(name) ?? throw Missing(name);

    /// <summary>
    /// A number outside Int32 or with a fraction, such as 3000000000 or 1.5, gives null, so Int
    /// reports it as missing.
    /// </summary>
    public static int? OptInt(this JsonElement j, string name) =>
        j.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out var v) ? v : null;

    /// <summary>
    /// Only a JSON true gives true; an absent field, false, or the string "true" all give false.
    /// </summary>
    public static bool Bool(this JsonElement j, string name) =>
        j.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.True;

    public static DateTimeOffset Time(this JsonElement j, string name) => ParseTime(j.Str(name));

    public static DateTimeOffset? OptTime(this JsonElement j, string name) =>
        j.OptStr(name) is { } s ? ParseTime(s) : null;

    /// <summary>
    /// Elements are turned into text with ToString, so a number 5 becomes "5".
    /// </summary>
    public static IReadOnlyList<string> Strings(this JsonElement j, string name) =>
        j.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.Array
            ? e.EnumerateArray().Select(item => item.ToString()).ToList()
            : new List<string>();

    /// <summary>
    /// Underscores are stripped and case ignored, so "PUSH_WAIT" matches PushWait; unknown names
    /// fall back to the member Unknown.
    /// </summary>
    public static T Enum<T>(this JsonElement j, string name) where T : struct =>
        System.Enum.TryParse<T>(j.Str(name).Replace("_", ""), true, out var v) && System.Enum.IsDefined(typeof(T), v)
            ? v : System.Enum.Parse<T>("Unknown");

    public static DateTimeOffset ParseTime(string value)
    {
        // .NET accepts at most 7 fractional digits; drop any beyond that.
        var dot = value.IndexOf('.');
        if (dot > 0)
        {
            var end = dot + 1;
            while (end < value.Length && char.IsDigit(value[end])) end++;
            // For "12:00:00.123456789Z" the dot is at index 8 and there are 9 digits, giving
            // "12:00:00.1234567Z".
            if (end - dot - 1 > 7) value = value[..(dot + 8)] + value[end..];
        }
        // AssumeUniversal makes text without an offset count as UTC.
        return DateTimeOffset.Parse(value, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal);
    }

    private static FormatException Missing(string name) => new("Missing field " + name);
}
