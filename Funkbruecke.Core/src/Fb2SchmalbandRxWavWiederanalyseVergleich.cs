using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Eintrag im Verlaufsvergleich wiederholter lokaler WAV-Analysen, abgeleitet aus einem Prüfbericht.
/// </summary>
public sealed record Fb2SchmalbandRxWavWiederanalyseVergleichEintrag(DateTimeOffset ErstelltAm, string ProtokollId, string AudioAufnahmeId, string Prioritaet, int Rang, string Auffaelligkeit, string Gesamtstatus, string NaechsteAktion, ushort BilanzPruefsumme, ushort EintragPruefsumme);

/// <summary>
/// Bündelt Prüfberichte aus wiederholten lokalen WAV-Analysen zu einem Verlaufsvergleich.
/// </summary>
public sealed record Fb2SchmalbandRxWavWiederanalyseVergleich(string Gesamtstatus, int Anzahl, int Kritisch, int Abweichungen, int Wartend, int Ok, IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> Eintraege, ushort VergleichPruefsumme);
