/*
 * Declares more FB2 vocabularies: mesh automation, reception, release and forwarding decisions,
 * actions for productive and pipeline reception, frame kinds, reply events, operating profiles,
 * and frequency and field-proof results. Two-window acceptance states, transmission modes and
 * narrowband modulations complete the set. Every member has an explicit number. Some enums are
 * byte-sized and others int-sized, and none carries logic.
 */
namespace Funkbruecke.Core.Kern;

public enum Fb2MeshAutomatikEntscheid : int
{
    Gesperrt = 0,
    AuftragBereit = 1,
}

public enum Fb2MeshEmpfangsEntscheid : int
{
    KeinMeshPaket = 0,
    Zugestellt = 1,
    WeiterleitungBereit = 2,
    Gesperrt = 3,
}

/// <summary>
/// Keine is 0, so the default value means no blockade; each other member names one blocking reason.
/// </summary>
public enum Fb2MeshFreigabeBlockade : int
{
    Keine = 0,
    NichtZustaendig = 1,
    RouteFehlt = 2,
    VorentscheidungGesperrt = 3,
    FeldnachweisFehlt = 4,
    BedienfreigabeFehlt = 5,
    KanalpruefungFehlt = 6,
    Fb1HorchfensterFehlt = 7,
    Sendesicherheit = 8,
    PttOderSendemotorAktiv = 9,
}

public enum Fb2MeshWeiterleitungsEntscheid : int
{
    NichtZustaendig = 0,
    RouteFehlt = 1,
    FreigabeErforderlich = 2,
    WeiterleitungBereit = 3,
    Gesperrt = 4,
}

public enum Fb2ProduktiverRxAktion : int
{
    NurMonitor = 0,
    Chat = 1,
    ChatUndAutoAntwort = 2,
    MeshPruefen = 3,
    SteuerungZuordnen = 4,
    EigenesEcho = 5,
    Duplikat = 6,
}

public enum Fb2RxPipelineAktion : int
{
    DirektQso = 0,
    MeshBeobachten = 1,
    EigenesEcho = 2,
    Duplikat = 3,
}

/// <summary>
/// Numbering starts at 1, so default(Fb2RahmenArt) is 0 and matches no named member; casting any
/// byte to this type compiles and runs without a range check.
/// </summary>
public enum Fb2RahmenArt : byte
{
    LinkBake = 1,
    Paket = 2,
    Steuerung = 3,
}

public enum Fb2TxRxAntwortereignis : int
{
    Keine = 0,
    Ack = 1,
    Nack = 2,
    Timeout = 3,
}

public enum Fb2Betriebsprofil : byte
{
    SsbSchmal = 1,
    FmNormal = 2,
    FmBreitLabor = 3,
}

public enum Fb2DirektAutomatikAntwortArt : int
{
    Keine = 0,
    Ok = 1,
    Wiederholen = 2,
}

public enum Fb2FrequenzPruefStatus : int
{
    Ok = 0,
    Sperre = 1,
}

public enum Fb2FeldnachweisErgebnis : int
{
    Offen = 0,
    PaketEmpfangen = 1,
    QsoBestaetigt = 2,
    Gesperrt = 3,
}

public enum Fb2ZweiFensterAbnahmeStatus : int
{
    Laeuft = 0,
    Bestanden = 1,
    Fehlgeschlagen = 2,
}

public enum Fb2ZweiFensterAntwort : int
{
    Offen = 0,
    Ok = 1,
    Wiederholen = 2,
}

public enum Fb2UebertragungsModus : byte
{
    ZweiFskRobust = 1,
    VierFsk = 2,
    AchtFsk = 3,
    SechzehnMfsk = 4,
    ZweiunddreissigMfsk = 5,
    VierundsechzigMfsk = 6,
    OfdmRobust = 7,
    OfdmNormal = 8,
    OfdmSchnell = 9,
}

public enum Fb2SchmalbandSymbolModulation : byte
{
    Dbpsk = 1,
    Qpsk = 2,
}
