/*
 * Holds one QSO protocol as immutable positional records: the main record gathers stations,
 * frequency, profile, mode, timestamps, status texts, a ushort ProtokollPruefsumme and a list of
 * step records.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Every step field is a plain string, so nothing here limits which values Status or Ergebnis can
/// hold.
/// </summary>
public sealed record Fb2MvpQsoProtokollSchritt(
    string Nummer,
    string Schritt,
    string Status,
    string Ergebnis,
    string NaechsteAktion);

/// <summary>
/// The five nullable timestamps can be null independently, and record equality compares Schritte by
/// list reference, not by its entries.
/// </summary>
public sealed record Fb2MvpQsoProtokoll(
    int SchemaVersion,
    DateTimeOffset ErstelltAm,
    string SoftwareVersion,
    string ProtokollId,
    string Status,
    bool QsoVollstaendig,
    bool ProduktiverFb2TxGesperrt,
    bool AutomatikGesperrt,
    string EigeneStation,
    string Gegenstation,
    string Stationspaar,
    long FrequenzHz,
    string FrequenzText,
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus Modus,
    string Profil,
    string ModusName,
    string Auftragskennung,
    ushort Sequenznummer,
    string RueckmeldungTyp,
    DateTimeOffset? TestTxGesendetAm,
    DateTimeOffset? GegenstationsRxAm,
    DateTimeOffset? AckNackGesendetAm,
    DateTimeOffset? AckNackEmpfangenAm,
    DateTimeOffset? AuftragsbindungAm,
    string RundlaufAmpel,
    string TimeoutAmpel,
    string Kurzfassung,
    string NaechsteAktion,
    ushort ProtokollPruefsumme,
    IReadOnlyList<Fb2MvpQsoProtokollSchritt> Schritte);
