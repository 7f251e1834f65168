/*
 * Row types for the view-model layer: four immutable records carry only preformatted text columns,
 * while FormularZeile wraps a form template with a status and recomputes its name, category and
 * field list from that template on every read.
 */
using Funkbruecke.Core.Kern;
using System.Linq;

namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RxWavRxEntscheidungZeile(string Stufe,string Protokoll,string Profil,string Prioritaet,string Kriterium,string Crc,string Feldserie,string Felddaten,string Stabilitaet,string Empfehlung,string FeldtestBeobachtung,string FeldtestMassnahme);

public sealed record ArqZeile(string Sequenz,string Ziel,string Status,string Wiederholungen,string NaechsteAktion,string Meldung);

public sealed record TeilnehmerZeile(string Rufzeichen,string Rolle,string Signal,string Status,string Zuletzt);

public sealed record LogbuchZeile(string Zeit,string Gegenstation,string Frequenz,string Betriebsart,string Bemerkung);

public sealed class FormularZeile
{
 public FormularZeile(FormularVorlage vorlage,string status){Vorlage=vorlage;Status=status;}
 public FormularVorlage Vorlage{get;}
 public string Name=>Vorlage.Name;
 public string Kategorie=>Vorlage.Kategorie;
 public string Status{get;}
 /// <summary>
 /// Joins field labels with comma and space, appending an asterisk to each mandatory one; a
 /// mandatory Name and an optional Ort give "Name*, Ort".
 /// </summary>
 public string Felder=>string.Join(", ",Vorlage.Felder.Select(feld=>feld.Pflichtfeld?feld.Bezeichnung+"*":feld.Bezeichnung));
 public override string ToString()=>Name+" · "+Kategorie;
}
