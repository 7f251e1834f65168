/*
 * Result of one lab loopback run: success, mode, sequence number, the received frame (null when
 * none), payload text, duration, quality, counts and a message.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed record Fb2LaborLoopbackErgebnis(
    bool Erfolgreich,
    Fb2UebertragungsModus Modus,
    string ModusName,
    ushort Sequenznummer,
    string RahmenText,
    Fb2Rahmen? EmpfangenerRahmen,
    string Nutztext,
    double DauerSekunden,
    double SignalQualitaet,
    int SampleAnzahl,
    int SymbolAnzahl,
    string Meldung);
