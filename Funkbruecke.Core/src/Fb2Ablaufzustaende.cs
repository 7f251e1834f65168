/*
 * Declares the FB2 direct-operation vocabularies: operator QSO phases, the categories a received
 * frame is sorted into, the reasons that block automatic sending or a send job, QSO and automation
 * phases, repeat decisions, readiness and start stages, and the actions for handing off live
 * reception. Every enum gives its members explicit integers, so each member keeps its number if
 * members are reordered or inserted. A static class adds one-character codes for short mode
 * actions. No type here holds state or logic.
 */
namespace Funkbruecke.Core.Kern;

public enum Fb2EinfachQsoBedienphase : int
{
    Bereit = 0,
    NachrichtVorbereiten = 1,
    Sendebereit = 2,
    Sendet = 3,
    WartetAufAntwort = 4,
    NachrichtEmpfangen = 5,
    AntwortBereit = 6,
    Bestaetigt = 7,
    Wiederholen = 8,
    Beobachten = 9,
    Fehler = 10,
}

public enum Fb2DirektRxKategorie : int
{
    Nutzdaten = 0,
    Ok = 1,
    Wiederholen = 2,
    EigenesEcho = 3,
    FalschesZiel = 4,
    Duplikat = 5,
    AlteSequenz = 6,
    FremdesQso = 7,
    Beschaedigt = 8,
}

/// <summary>
/// Keine is 0 and so the default value; a field that was never set reads as not blocked.
/// </summary>
public enum Fb2DirektSendeautomatikBlockade : int
{
    Keine = 0,
    PruefungLaeuft = 1,
    StartNachladungLaeuft = 2,
    SendemotorLaeuft = 3,
    BetriebsProbelaufLaeuft = 4,
    PttAktiv = 5,
    CatBeschaeftigt = 6,
    Gedrosselt = 7,
    KeinAuftrag = 8,
    KeinAudioAusgang = 9,
    AudioEingangInaktiv = 10,
    KanalpruefungInaktiv = 11,
    Fb1HorchfensterInaktiv = 12,
    Fb1HorchfensterBlockiert = 13,
    Sendesicherheit = 14,
}

public enum Fb2DirektSendeauftragBlockade : int
{
    Keine = 0,
    NichtFaellig = 1,
    KeinRahmen = 2,
    UnbekannterRahmen = 3,
    Fb2RahmenUngueltig = 4,
    Fb2ModusNichtUnterstuetzt = 5,
}

public enum Fb2DirektQsoPhase : int
{
    KeinQso = 0,
    WartetAufAntwort = 1,
    NutzdatenEmpfangen = 2,
    Bestaetigt = 3,
    WiederholungNoetig = 4,
    Beobachtet = 5,
    Verworfen = 6,
}

public enum Fb2DirektWiederholEntscheid : int
{
    Vorbereiten = 0,
    BereitsBereit = 1,
    LimitErreicht = 2,
}

public enum Fb2DirektBetriebsbereitschaftStatus : int
{
    Bereit = 0,
    Warnung = 1,
    Gesperrt = 2,
}

public enum Fb2DirektAutomatikPhase : int
{
    EmpfangVorbereiten = 0,
    EmpfangAktiv = 1,
    AuftragPruefen = 2,
    AntwortSenden = 3,
    Sendet = 4,
    WartetAufAntwort = 5,
    WiederholungFaellig = 6,
    Gesperrt = 7,
}

/// <summary>
/// Gesperrt is 0, so an unset stage reads as locked.
/// </summary>
public enum Fb2DirektPraxisstartStufe : int
{
    Gesperrt = 0,
    EmpfangBereit = 1,
    TrockenPruefbar = 2,
    AutomatikBereit = 3,
}

/// <summary>
/// These are const chars, so their values are compiled into calling code, and callers must be
/// rebuilt when one changes.
/// </summary>
public static class Fb2ModusKurzAktion
{
    public const char Testen = '?';
    public const char Bestaetigen = '+';
    public const char Ablehnen = '-';
    public const char Festlegen = '!';
}

public enum Fb2FunktionsStatus : int
{
    Gesperrt = 0,
    Labor = 1,
    Bereit = 2,
    Produktiv = 3,
}

public enum Fb2LiveRxAndockAktion : int
{
    DirektQso = 0,
    MeshMithoeren = 1,
    MeshWeiterleiten = 2,
    MeshLokalZustellen = 3,
    LinkBake = 4,
    Ignorieren = 5,
}
