/*
 * Declares one immutable positional record that groups result values, with compiler-generated
 * value equality and no further logic.
 */
using System.Collections.Concurrent;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// SnrDb and FrequenzAbweichungHz default to null, so callers may leave them out.
/// </summary>
public sealed record Fb2AudioEmpfangsErgebnis(
    bool Erfolgreich,
    Fb2UebertragungsModus Modus,
    string ModusName,
    string RahmenText,
    Fb2Rahmen? Rahmen,
    Fb2LinkBake? LinkBake,
    string Text,
    double SignalQualitaet,
    int SymbolAnzahl,
    int StartSample,
    string Meldung,
    double? SnrDb = null,
    double? FrequenzAbweichungHz = null);
