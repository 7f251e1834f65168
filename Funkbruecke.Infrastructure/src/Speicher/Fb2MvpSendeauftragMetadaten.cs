/*
 * Immutable positional record holding one send job's metadata: schema version, creation time,
 * status flags, the Core profile and mode, addresses, payload and frame sizes, WAV sample timing,
 * file names and two checksums, all fixed at construction.
 */
using System.Text.Json;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Both checksums are ushort, so each ranges 0 to 65535.
/// </summary>
public sealed record Fb2MvpSendeauftragMetadaten(
    int SchemaVersion,
    DateTimeOffset ErstelltAm,
    string Auftragskennung,
    string Status,
    bool BereitZumVormerken,
    bool ProduktiverFb2TxWeiterGesperrt,
    Funkbruecke.Core.Kern.Fb2Betriebsprofil Betriebsprofil,
    Funkbruecke.Core.Kern.Fb2UebertragungsModus Modus,
    string ModusName,
    string ModusKurzname,
    ushort Sequenznummer,
    string Absender,
    string Empfaenger,
    int NutzdatenBytes,
    int RahmenZeichen,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    string JsonDateiname,
    string WavDateiname,
    ushort RahmenPruefsumme,
    ushort WavSamplePruefsumme,
    string Sicherheitsstatus,
    string Kurzfassung,
    string NaechsteAktion);
