using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>Geringste Laufzeitlage für die FB2-Direkt-Sendeautomatik.</summary>
public sealed record Fb2DirektSendeautomatikLage(
    bool HatFaelligenAuftrag,
    bool PruefungLaeuft,
    bool StartNachladungLaeuft,
    bool SendemotorLaeuft,
    bool BetriebsProbelaufLaeuft,
    bool PttAktiv,
    bool CatBeschaeftigt,
    bool Gedrosselt,
    bool AudioAusgangVorhanden,
    bool AudioEingangAktiv,
    bool KanalFreiPruefungAktiv,
    bool Fb1HorchfensterAktiv,
    int Fb1HorchfensterRestSekunden,
    bool SendesicherheitOk,
    string Sendesicherheitswarnung);

/// <summary>
/// Ergebnis der zusammengefassten FB2-Direkt-Sendeautomatik. Sie trennt
/// eine kurzfristig belegte, aber nicht defekte Ausgabe von kontrollierten
/// Betriebsstufen und harten Sicherungen.
/// </summary>
public sealed record Fb2DirektSendeautomatikBewertung(
    bool DarfStarten,
    Fb2DirektSendeautomatikBlockade Blockade,
    string Status,
    string NaechsteAktion,
    TimeSpan? ErneutPruefenNach,
    bool DiagnoseSchreiben);

/// <summary>Fachliche Lage eines fälligen FB2-Direktversuchs.</summary>
public sealed record Fb2DirektSendeauftragLage(
    string Typ,
    string RahmenText,
    bool IstFaellig,
    IReadOnlyCollection<Fb2UebertragungsModus> UnterstuetzteFb2Modi);
