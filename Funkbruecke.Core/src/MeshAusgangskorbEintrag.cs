namespace Funkbruecke.Core.Kern;

/// Ein Mesh-Ausgangskorb-Eintrag.
public sealed record MeshAusgangskorbEintrag(
    string PaketId,
    string ZielRufzeichen,
    string LetzterNaechsterHop,
    string NutzlastKurz,
    string NutzlastArt,
    DateTimeOffset ErstelltAm,
    DateTimeOffset AktualisiertAm,
    DateTimeOffset NaechsterVersuchAb,
    DateTimeOffset? ZugestelltAm,
    int Sendeversuche,
    int MaximaleSendeversuche,
    string Status,
    string LetzteMeldung,
    MeshWeiterleitungNutzlast Weiterleitung,
    bool IstFb2Mesh = false);

/// Daten für die Livebewertung eines FB2-Mesh-Ausgangskorbeintrags.
public sealed record Fb2MeshLiveAusgangskorbLage(
    MeshAusgangskorbEintrag Eintrag,
    DateTimeOffset Jetzt,
    TimeSpan AntwortTimeout,
    Fb2MeshUebertragungsPlan Plan,
    IEnumerable<Fb2Feldnachweis> Feldnachweise,
    string EigeneStation,
    bool BedienfreigabeAktiv);
