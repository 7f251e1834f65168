/*
 * Decides whether a received frame may get an automatic OK reply and, if so, builds that reply
 * frame. PruefeUndErzeuge first takes the verdict of Fb2DirektAutomatikAntwortPruefung.Bewerte. It
 * then builds an Ack frame addressed back to the sender, decodes that frame again and compares it
 * with the received header. Any failing step returns RueckwegBereit false with no frame.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Entscheidet, ob zu einem passenden Paket ein sofort sendbarer OK-Rückweg erzeugt werden darf.
/// </summary>
public sealed record Fb2DirektAutoOkRueckwegEntscheidung(
    bool RueckwegBereit,
    string Status,
    string Detail,
    Fb2Rahmen? RueckmeldeRahmen);

/// <summary>
/// Baut einen OK-Rückweg ausschließlich aus einem empfangenen, passenden Paket.
/// </summary>
public static class Fb2DirektAutoOkRueckweg
{
    /// <summary>
    /// Prüft, ob ein automatisches OK zulässig ist, und erzeugt dann einen Rückmelderahmen, der vor der Freigabe erneut dekodiert und geprüft wird.
    /// </summary>
    public static Fb2DirektAutoOkRueckwegEntscheidung PruefeUndErzeuge(Fb2Rahmen rahmen, string eigenesRufzeichen)
    {
        ArgumentNullException.ThrowIfNull(rahmen);
        var antwort = Fb2DirektAutomatikAntwortPruefung.Bewerte(rahmen, eigenesRufzeichen);
        // Both conditions must hold: the verdict must be Ok and must ask for queuing; otherwise
        // the evaluator's status and reason are passed on unchanged.
        if (antwort.Art != Fb2DirektAutomatikAntwortArt.Ok || !antwort.SollAntwortEinreihen)
        {
            return new Fb2DirektAutoOkRueckwegEntscheidung(false, antwort.Status, antwort.Begruendung, null);
        }
        // Call signs are trimmed and upper-cased, so " dl1abc " becomes "DL1ABC"; null or
        // whitespace becomes an empty string.
        var eigenes = Normalisiere(eigenesRufzeichen);
        var gegenstation = Normalisiere(rahmen.Kopf.Absender);
        var rueckmeldung = Fb2DirektRueckmeldungRahmen.Erzeuge(
            rahmen,
            Fb2MvpRueckmeldungArt.Ack,
            eigenes,
            gegenstation,
            "OK",
            true);
        // The built frame is decoded as if it had been received, so a frame that cannot be read
        // back is never released; null content counts as failure too.
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(rueckmeldung, out var inhalt, out var fehler) || inhalt is null)
        {
            return new Fb2DirektAutoOkRueckwegEntscheidung(false, "Auto-OK gesperrt.", "Rückmelderahmen ist nicht dekodierbar: " + fehler, null);
        }
        // The Ack kind, sequence number and original sender and recipient must match the received
        // header. The direction must be reversed, with the own station as sender. The content must
        // not carry the automation lock.
        var passend = inhalt.Art == Fb2MvpRueckmeldungArt.Ack
            && inhalt.Sequenznummer == rahmen.Kopf.Sequenznummer
            && inhalt.OriginalAbsender.Equals(Normalisiere(rahmen.Kopf.Absender), StringComparison.OrdinalIgnoreCase)
            && inhalt.OriginalEmpfaenger.Equals(Normalisiere(rahmen.Kopf.Empfaenger), StringComparison.OrdinalIgnoreCase)
            && rueckmeldung.Kopf.Absender.Equals(Normalisiere(eigenesRufzeichen), StringComparison.OrdinalIgnoreCase)
            && rueckmeldung.Kopf.Empfaenger.Equals(Normalisiere(rahmen.Kopf.Absender), StringComparison.OrdinalIgnoreCase)
            && !inhalt.AutomatikGesperrt;
        return passend
            ? new Fb2DirektAutoOkRueckwegEntscheidung(true, "Auto-OK bereit.", $"OK für Sequenz {rahmen.Kopf.Sequenznummer} an {rahmen.Kopf.Absender} läuft über die Warteschlange.", rueckmeldung)
            : new Fb2DirektAutoOkRueckwegEntscheidung(false, "Auto-OK gesperrt.", "Rückmelderichtung, Sequenz oder Automatikkennzeichen passen nicht zum Paket.", null);
    }

    private static string Normalisiere(string? rufzeichen)
        => string.IsNullOrWhiteSpace(rufzeichen) ? string.Empty : rufzeichen.Trim().ToUpperInvariant();
}
