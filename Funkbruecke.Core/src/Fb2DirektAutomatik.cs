/*
 * Decides whether an incoming FB2 frame gets an automatic OK reply. Callsigns are trimmed and
 * upper-cased before they are compared. The checks run in a fixed order: control frames, own
 * echoes, direct address, then broadcast versus other recipients. Only a direct address yields a
 * reply.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Die Aktion „OK" wird auf einem eingegangenen Paket eines anderen Absenders, das direkt an diese
/// Station adressiert ist, automatisch zum Einreihen vorgesehen.
/// </summary>
public sealed record Fb2DirektAutomatikAntwortEntscheidung(Fb2DirektAutomatikAntwortArt Art, bool SollAntwortEinreihen, string Status, string Begruendung);

public static class Fb2DirektAutomatikAntwortPruefung
{
    public static Fb2DirektAutomatikAntwortEntscheidung Bewerte(Fb2Rahmen rahmen, string eigenesRufzeichen)
    {
        ArgumentNullException.ThrowIfNull(rahmen);

        var ich = NormalisiereRufzeichen(eigenesRufzeichen);
        if (rahmen.Kopf.Art is not Fb2RahmenArt.Paket)
        {
            return Keine("Steuerrahmen werden nicht automatisch beantwortet.");
        }

        // The echo check runs before the address check, so a packet sent from this station to
        // itself is never answered.
        if (NormalisiereRufzeichen(rahmen.Kopf.Absender).Equals(ich, StringComparison.OrdinalIgnoreCase))
        {
            return Keine("Eigene Echos werden nicht bestätigt.");
        }

        if (NormalisiereRufzeichen(rahmen.Kopf.Empfaenger).Equals(ich, StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2DirektAutomatikAntwortEntscheidung(
                Fb2DirektAutomatikAntwortArt.Ok,
                true,
                "OK automatisch einreihen.",
                "Der FB2-Paketrahmen ist direkt an diese Station gerichtet.");
        }

        // "ALLE" is compared without trimming, so a recipient with surrounding spaces gets the
        // other-recipient reason instead of the broadcast one.
        return rahmen.Kopf.Empfaenger.Equals("ALLE", StringComparison.OrdinalIgnoreCase)
            ? Keine("Rundrufe werden nicht automatisch direkt bestätigt.")
            : Keine($"Paket ist an {rahmen.Kopf.Empfaenger} gerichtet.");
    }

    private static Fb2DirektAutomatikAntwortEntscheidung Keine(string begruendung) =>
        new(Fb2DirektAutomatikAntwortArt.Keine, false, "Keine automatische Antwort.", begruendung);

    /// <summary>
    /// Null or blank callsigns become empty strings. If the own callsign is blank, a frame whose
    /// sender is also blank counts as an own echo.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen) =>
        string.IsNullOrWhiteSpace(rufzeichen) ? string.Empty : rufzeichen.Trim().ToUpperInvariant();
}
