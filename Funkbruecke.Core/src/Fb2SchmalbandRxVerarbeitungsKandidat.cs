namespace Funkbruecke.Core.Kern;

/// <summary>
/// Delegierter Empfaenger-Kandidat fuer die Verarbeitungskette des Schmalband-Fachmodus.
///
/// Fb2SchmalbandRxVerarbeitungsKandidat haelt genau eine Schmalband-Laborannahme als passives, lokales
/// Empfaenger-Zielobjekt zusammen mit dem referenzierten Rahmen, dessen Rohtext, der Quelle, dem Zielpfad,
/// dem Gueltigkeits- und Bereitschaftsstatus, einer Meldung und einer Kandidat-Pruefsumme.
/// Er aktiviert weder Hardware-/Antennenzugriff noch reale Radio-, IQ- oder Audioverarbeitung,
/// Demodulation, Detektion, Paketierung, Fehlercodierung oder Decodierung.
/// </summary>
public sealed record Fb2SchmalbandRxVerarbeitungsKandidat(
    Fb2SchmalbandRxLaborAnnahme QuellAnnahme,
    Fb2Rahmen Rahmen,
    string RahmenText,
    string Quelle,
    string ZielPfad,
    bool IstGueltig,
    bool IstBereit,
    string Meldung,
    ushort KandidatPruefsumme);
