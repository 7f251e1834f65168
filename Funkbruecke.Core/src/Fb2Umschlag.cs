namespace Funkbruecke.Core.Kern;

/// Primäre FB2-Umschlagsarten. Fremde Werte bleiben an der ersten Stelle erhalten, werden aber nicht interpretiert.
public static class Fb2UmschlagTyp
{
    /// Nutzdaten für den Endteilnehmer.
    public const string Daten = "D"; // Nutzdaten für den Endteilnehmer.
    /// Modus-/QSY-Nachricht mit Konsensbestätigung.
    public const string Modus = "M"; // Modus-/QSY-Nachricht mit Konsensbestätigung.
    /// Direkte Hop-Bestätigung einer technischen Nachricht.
    public const string HopBestaetigung = "H"; // Direkte Hop-Bestätigung einer technischen Nachricht.
    /// Optionale Ende-zu-Ende-Bestätigung.
    public const string EndeZuEndeBestaetigung = "A"; // Optionale Ende-zu-Ende-Bestätigung.
    /// Nachricht ohne Link-Empfang, adaptiv zur nächsten Kette vermittelt.
    public const string NichtBestaetigt = "N"; // Nachricht ohne Link-Empfang, adaptiv zur nächsten Kette vermittelt.
    /// Dateiübertragung.
    public const string Datei = "F"; // Dateiübertragung.
    /// Fehlermeldung bzw. Störung im Umschlag.
    public const string Fehler = "E"; // Fehlermeldung bzw. Störung im Umschlag.

    /// <summary>↦ Prüft, ob der Typ bekannt ist.</summary>
    public static bool IstBekannt(string typ) => typ is Daten or Modus or HopBestaetigung or EndeZuEndeBestaetigung or NichtBestaetigt or Datei or Fehler;
}

/// Technische Empfänger, die niemals per manueller Weiterleitung manuell verbraucht werden.
public static class Fb2TechnischeEmpfaenger
{
    /// Routinetelegramme für Tracker, Freigabe und Mesh-Status.
    public const string Alle = "ALLE";
    /// Route Bake; ein manueller Empfang ist verboten.
    public const string Bake = "BAKE";

    /// <summary>↦ Prüft, ob der Empfänger die technische Bake ist.</summary>
    public static bool IstBake(string rufzeichen) => Normalisiere(rufzeichen).Equals(Bake, StringComparison.OrdinalIgnoreCase);

    /// <summary>↦ Prüft, ob der Empfänger für jeden Client technisch zustellbar ist.</summary>
    public static bool IstAlle(string rufzeichen) => Normalisiere(rufzeichen).Equals(Alle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null call sign is treated as empty, so it matches neither ALLE nor BAKE.
    /// </summary>
    private static string Normalisiere(string rufzeichen) => (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
}

/// Gemeinsamer, transportierter FB2-Umschlag. Typ und Nummer gehören dauerhaft zur Nachricht.
public sealed record Fb2Umschlag(string Typ, ushort Sequenznummer, string AbsenderRufzeichen, IReadOnlyList<string> Pfad, string Daten)
{
    /// Der erste nicht markierte Hop im Pfad.
    public string NaechsterHop => Pfad.Where(eintrag => !Fb2UmschlagCodec.IstHopMarkiert(eintrag)).Select(Fb2UmschlagCodec.EntferneHopMarkierung).FirstOrDefault(hop => !string.IsNullOrWhiteSpace(hop)) ?? string.Empty;
    /// Das finale Ziel ist der zuletzt verbleibende Pfadeintrag.
    public string ZielRufzeichen => Pfad.Count > 0 ? Fb2UmschlagCodec.EntferneHopMarkierung(Pfad[^1]) : string.Empty;
    /// ↦ Prüft, ob der nächste Hop bereits das Ziel ist.
    public bool IstDirekt => NaechsterHop.Equals(ZielRufzeichen, StringComparison.OrdinalIgnoreCase);
    /// Anzahl noch verbleibender Pfadeinträge ohne den direkten Absender.
    public int RestHops => Math.Max(0, Pfad.Count(eintrag => !Fb2UmschlagCodec.IstHopMarkiert(eintrag)) - 1);
    /// Ein Ziel `BAKE` ist nie manuell verbrauchbar.
    public bool IstBake => Fb2TechnischeEmpfaenger.IstBake(ZielRufzeichen);
    /// `ALLE` ist grundsätzlich ein technischer Routinepfad.
    public bool IstRundruf => Fb2TechnischeEmpfaenger.IstAlle(ZielRufzeichen);
}
