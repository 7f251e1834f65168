namespace Funkbruecke.Core.Kern;

/// <summary>
/// Uebersetzt einen Startlaufblock in eine konkrete menschliche Uebernahmeaufgabe. Die Aufgabe
/// bleibt read-only: Sie gibt die naechste Eingabeflaeche und den Nachweis an, schreibt aber
/// nichts in Startlisten, Materialisten oder Berichte.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmeaufgabe(
    int Nummer,
    string Aufgabe,
    string Ziel,
    string Status,
    string Arbeitsregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);
