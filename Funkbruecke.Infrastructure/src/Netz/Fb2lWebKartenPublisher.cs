/*
 * Posts a heartbeat as JSON to a map web endpoint and reports the outcome as a result record
 * instead of throwing. SendeAsync encodes the heartbeat, adds an optional bearer token, and turns
 * HTTP responses and network or cancellation failures into Fb2lWebKartenSendeErgebnis.
 */
using System.Net.Http.Headers;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Netz;

public sealed record Fb2lWebKartenSendeErgebnis(
    bool Erfolgreich,
    int Statuscode,
    string Meldung);

public sealed class Fb2lWebKartenPublisher
{
    /// <summary>
    /// Used whenever SendeAsync is given no endpoint.
    /// </summary>
    private static readonly Uri StandardEndpunkt = new("https://fb2l-karte.example/api/heartbeat");

    private readonly HttpClient _httpClient;

    /// <summary>
    /// A timeout after six seconds surfaces as TaskCanceledException, which SendeAsync turns into a
    /// failed result.
    /// </summary>
    public Fb2lWebKartenPublisher()
        : this(new HttpClient { Timeout = TimeSpan.FromSeconds(6) })
    {
    }

    /// <summary>
    /// This class never disposes the injected client, so the caller keeps ownership of it.
    /// </summary>
    public Fb2lWebKartenPublisher(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<Fb2lWebKartenSendeErgebnis> SendeAsync(
        Fb2lWebHeartbeat heartbeat,
        Uri? endpunkt = null,
        string? token = null,
        CancellationToken cancellationToken = default)
    {
        var ziel = endpunkt ?? StandardEndpunkt;
        using var anfrage = new HttpRequestMessage(HttpMethod.Post, ziel)
        {
            Content = new StringContent(Fb2lWebHeartbeatErzeuger.KodiereJson(heartbeat), Encoding.UTF8, "application/json"),
        };
        // A null or whitespace-only token sends no Authorization header.
        if (!string.IsNullOrWhiteSpace(token))
        {
            anfrage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());
        }

        try
        {
            // A non-success status does not throw here; it becomes a failed result with a
            // shortened response body.
            using var antwort = await _httpClient.SendAsync(anfrage, cancellationToken).ConfigureAwait(false);
            var text = await antwort.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var statuscode = (int)antwort.StatusCode;
            return new Fb2lWebKartenSendeErgebnis(
                antwort.IsSuccessStatusCode,
                statuscode,
                antwort.IsSuccessStatusCode
                    ? $"FB2L-Webkarte aktualisiert: HTTP {statuscode}."
                    : $"FB2L-Webkarte abgelehnt: HTTP {statuscode}, {Kuerze(text)}");
        }
        catch (Exception ex) when (
            ex is HttpRequestException
            or TaskCanceledException
            or OperationCanceledException)
        {
            // Status 0 marks that no HTTP response arrived; any other exception type propagates.
            return new Fb2lWebKartenSendeErgebnis(false, 0, "FB2L-Webkarte nicht erreichbar: " + ex.Message);
        }
    }

    private static string Kuerze(string? text)
    {
        // A null separator splits on any whitespace, so "  a\n\n b " becomes "a b".
        var knapp = string.Join(" ", (text ?? "").Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        // A body longer than 180 characters keeps only its first 180.
        return knapp.Length <= 180 ? knapp : knapp[..180];
    }
}
