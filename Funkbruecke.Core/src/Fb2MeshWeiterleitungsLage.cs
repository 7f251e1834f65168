/*
 * Three immutable positional records with value equality: one bundles a frame, an optional route
 * and a hop count, one wraps a prior Fb2MeshWeiterleitungsBewertung with status flags, and one
 * holds the resulting outcome texts.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Route is nullable, so code reading this record must handle a frame for which no route exists.
/// </summary>
public sealed record Fb2MeshWeiterleitungsLage(
    string EigeneStation,
    Fb2Rahmen Rahmen,
    MeshRoute? Route,
    bool DuplikatBekannt,
    bool ProduktiveWeiterleitungFreigegeben,
    int RestHops);

public sealed record Fb2MeshFreigabeLage(
    Fb2MeshWeiterleitungsBewertung Vorentscheidung,
    bool FeldnachweisVorhanden,
    bool BedienfreigabeAktiv,
    bool KanalFreiPruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool SendesicherheitOk,
    bool PttAktiv,
    bool SendemotorLaeuft);

public sealed record Fb2MeshFreigabeBewertung(
    Fb2MeshFreigabeBlockade Blockade,
    bool FreigabeketteBereit,
    bool DarfInAusgangskorb,
    string Status,
    string Detail,
    string NaechsteAktion);
