namespace Funkbruecke.Core.Kern;

/// <summary>
/// Typisierter Fb2-Rahmenkopf — kein dictionary-basierter Legacy-Container.
/// </summary>
/// <param name="Version">Fb2-Versionsbyte.</param>
/// <param name="Art">Rahmenart.</param>
/// <param name="Modus">Übertragungsmodus.</param>
/// <param name="Sequenznummer">Rahmennummer im Sendevorgang.</param>
/// <param name="Absender">ASCII-Absendercall, max. 10 Zeichen.</param>
/// <param name="Empfaenger">ASCII-Empfängercall, max. 10 Zeichen.</param>
/// <param name="NutzdatenBytes">Länge der (ggf. komprimierten) Nutzdaten.</param>
/// <param name="NutzdatenPruefsumme">CRC-16/CCITT-FALSE der Nutzdaten.</param>
/// <param name="KopfPruefsumme">CRC-16/CCITT-FALSE des Kopffeldes.</param>
/// <param name="Kompression">Verwendete Nutzdatenkompression.</param>
/// <param name="UebertrageneNutzdatenBytes">Anzahl der übertragenen Nutzdatenbytes.</param>
public sealed record Fb2Rahmenkopf(
    byte Version,
    Fb2RahmenArt Art,
    Fb2UebertragungsModus Modus,
    ushort Sequenznummer,
    string Absender,
    string Empfaenger,
    int NutzdatenBytes,
    ushort NutzdatenPruefsumme,
    ushort KopfPruefsumme,
    NutzdatenKompressionsart Kompression = NutzdatenKompressionsart.Keine,
    int UebertrageneNutzdatenBytes = 0);
