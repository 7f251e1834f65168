using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Leichte Referenz auf einen gespeicherten WAV-Prüfbericht.
/// </summary>
public sealed record Fb2SchmalbandRxWavPruefberichtReferenz(DateTimeOffset ErstelltAm, string ProtokollId, string ProfilKurzname, string AudioAufnahmeId, string PruefberichtStatus, ushort ProtokollPruefsumme, bool PruefberichtGueltig, string FeldserienKennung = "", string Gegenstation = "", string Testort = "", string Frequenz = "", string Betriebsart = "");
