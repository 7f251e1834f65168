/*
 * Declares positional data records for mesh routing decisions: the inputs for judging a fallback
 * route after a next hop has failed, and the verdict returned; a route's field-evidence
 * assessment; and the conditions gathered for a practical release. None of them carry logic of
 * their own.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2MeshErsatzrouteLage(
    Fb2MeshUebertragungsPlan Plan,
    string FehlgeschlagenerNaechsterHop,
    int Fehlversuche,
    int MindestFehlversuche,
    bool TimeoutFaellig,
    bool BedienfreigabeAktiv);

public sealed record Fb2MeshErsatzrouteBewertung(
    bool SollErsatzNutzen,
    Fb2HopEmpfehlung? GewaehlterHop,
    string Status,
    string Detail,
    string NaechsteAktion);

public sealed record Fb2MeshRoutenFeldnachweisBewertung(
    bool IstFreigegeben,
    int HopAnzahl,
    int MaximaleHops,
    IReadOnlyList<Fb2NachbarFeldnachweis> Nachbarlinks,
    IReadOnlyList<string> FehlendeHops,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>
/// AudioIoBereit defaults to true, so callers that leave it out have audio I/O counted as ready.
/// </summary>
public sealed record Fb2MeshPraxisFreigabeLage(
    Fb2MeshRoutenFeldnachweisBewertung Routenbewertung,
    bool BedienfreigabeAktiv,
    bool KanalwacheAktiv,
    bool SendesicherheitOk,
    bool PttUndSendemotorFrei,
    bool AudioIoBereit = true);
