/*
 * Compact beacon entries for a neighbour and for a topology link, each storing its mode as a plain
 * number and resolving it through Fb2ModusKurzCodec only when Modus is read.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2BakeNachbarKurz(
	string Rufzeichen,
	int ModusNummer,
	int QualitaetProzent)
{
	public Fb2UebertragungsModus Modus => Fb2ModusKurzCodec.ModusAusNummer(ModusNummer);
}

public sealed record Fb2BakeTopologieLinkKurz(
	string VonRufzeichen,
	string NachRufzeichen,
	int ModusNummer,
	int QualitaetProzent,
	int LatenzMs,
	int VerlustProzent,
	int HopTiefe)
{
	public Fb2UebertragungsModus Modus => Fb2ModusKurzCodec.ModusAusNummer(ModusNummer);
}
