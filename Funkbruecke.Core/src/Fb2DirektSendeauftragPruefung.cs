namespace Funkbruecke.Core.Kern;

/// <summary>
/// Decides from the queued frame text alone whether a due job may go to the pre-TX check. Every
/// blocking result comes from Sperre, so only the three success paths set DarfVorTxPruefen.
/// </summary>
public static class Fb2DirektSendeauftragPruefung
{
    public static Fb2DirektSendeauftragBewertung Bewerte(Fb2DirektSendeauftragLage lage)
    {
        // A null lage throws instead of returning a blocking result.
        ArgumentNullException.ThrowIfNull(lage);

        // Readiness is checked first, so a job that is not yet due is reported as NichtFaellig
        // even when its frame is empty or broken.
        if (!lage.IstFaellig)
        {
            return Sperre(
                Fb2DirektSendeauftragBlockade.NichtFaellig,
                "Auftrag ist nicht fällig.",
                "Die Warteschlange darf nur fällige FB1-/FB2-Aufträge an den Sendemotor übergeben.");
        }

        // Leading and trailing whitespace is removed before the prefix tests, so " FB2|…" is still
        // recognised. A null frame is treated like an empty one.
        var rahmenText = lage.RahmenText?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(rahmenText))
        {
            return Sperre(
                Fb2DirektSendeauftragBlockade.KeinRahmen,
                "Auftrag ohne Paketrahmen.",
                "Der Sendemotor braucht einen vollständigen FB1- oder FB2-Rahmen.");
        }

        // FB1 frames are passed on without decoding or a mode check. Fb2Rahmen stays null and IstFb2
        // false, so callers must not expect a decoded frame here.
        if (rahmenText.StartsWith("FB1|", StringComparison.Ordinal))
        {
            return new Fb2DirektSendeauftragBewertung(
                DarfVorTxPruefen: true,
                IstFb2: false,
                Fb2Rahmen: null,
                Blockade: Fb2DirektSendeauftragBlockade.Keine,
                Status: "FB1-Auftrag bereit für Vor-TX-Prüfung.",
                Detail: $"Auftrag {lage.Typ} enthält einen FB1-Rahmen.");
        }

        // "FB2L|" does not start with "FB2|", so link beacons never reach the FB2 decoder below.
        // They must decode, but they also return IstFb2 false and no Fb2Rahmen.
        if (rahmenText.StartsWith("FB2L|", StringComparison.Ordinal))
        {
            if (!Fb2LinkBakeCodec.VersucheDekodieren(rahmenText, out var linkBake, out var linkBakeFehler) || linkBake is null)
            {
                return Sperre(
                    Fb2DirektSendeauftragBlockade.UnbekannterRahmen,
                    "FB2L-Link-Bake ist nicht dekodierbar.",
                    linkBakeFehler);
            }

            return new Fb2DirektSendeauftragBewertung(
                DarfVorTxPruefen: true,
                IstFb2: false,
                Fb2Rahmen: null,
                Blockade: Fb2DirektSendeauftragBlockade.Keine,
                Status: "FB2L-Link-Bake bereit für Vor-TX-Prüfung.",
                Detail: $"Auftrag {lage.Typ} enthält eine FB2L-Link-Bake von {linkBake.Rufzeichen}.");
        }

        // Any other prefix, including lowercase variants, is blocked because the comparison is
        // ordinal.
        if (!rahmenText.StartsWith("FB2|", StringComparison.Ordinal))
        {
            return Sperre(
                Fb2DirektSendeauftragBlockade.UnbekannterRahmen,
                "Auftrag enthält keinen bekannten FB1-/FB2-Rahmen.",
                "Unbekannte Rahmen werden nicht automatisch gesendet.");
        }

        if (!Fb2RahmenCodec.VersucheDekodieren(rahmenText, out var rahmen, out var fehler) || rahmen is null)
        {
            return Sperre(
                Fb2DirektSendeauftragBlockade.Fb2RahmenUngueltig,
                "FB2-Auftrag ist nicht dekodierbar.",
                fehler);
        }

        // The mode check runs only after a successful decode. An empty mode set therefore blocks
        // every FB2 frame, while FB1 and FB2L frames are unaffected.
        if (!lage.UnterstuetzteFb2Modi.Contains(rahmen.Kopf.Modus))
        {
            var modus = Fb2ModusKatalog.Hole(rahmen.Kopf.Modus);
            var erlaubt = FormatiereUnterstuetzteModi(lage.UnterstuetzteFb2Modi);
            return Sperre(
                Fb2DirektSendeauftragBlockade.Fb2ModusNichtUnterstuetzt,
                $"FB2-Modus {modus.AnzeigeName} ist für automatische Audio-TX nicht freigegeben.",
                $"Erlaubt im Direktbetrieb sind aktuell {erlaubt}. Nicht freigegebene Modi bleiben gesperrt, bis Audio-TX, RX-Rückprüfung und Feldfreigabe dafür abgeschlossen sind.");
        }

        return new Fb2DirektSendeauftragBewertung(
            DarfVorTxPruefen: true,
            IstFb2: true,
            Fb2Rahmen: rahmen,
            Blockade: Fb2DirektSendeauftragBlockade.Keine,
            Status: "FB2-Auftrag bereit für Vor-TX-Prüfung.",
            Detail: $"Sequenz {rahmen.Kopf.Sequenznummer}, {Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).AnzeigeName}, {rahmen.Kopf.NutzdatenBytes} Nutzdatenbyte(s). Direktbetrieb ist bis OFDM schnell prüfbar; vor HF folgen Kanalwache, Horchfenster, Sendesicherheit und echte CAT-PTT-Freigabe.");
    }

    /// <summary>
    /// Every blocked result has DarfVorTxPruefen and IstFb2 false and no Fb2Rahmen, whatever frame was
    /// read.
    /// </summary>
    private static Fb2DirektSendeauftragBewertung Sperre(
        Fb2DirektSendeauftragBlockade blockade,
        string status,
        string detail)
        => new(
            DarfVorTxPruefen: false,
            IstFb2: false,
            Fb2Rahmen: null,
            Blockade: blockade,
            Status: status,
            Detail: detail);

    private static string FormatiereUnterstuetzteModi(IReadOnlyCollection<Fb2UebertragungsModus> modi)
    {
        if (modi.Count == 0)
        {
            return "keine FB2-Audiomodi";
        }

        // Modes that share a display name, ignoring case, are listed only once.
        return string.Join(", ", modi
            .Select(modus => Fb2ModusKatalog.Hole(modus).AnzeigeName)
            .Distinct(StringComparer.OrdinalIgnoreCase));
    }
}
