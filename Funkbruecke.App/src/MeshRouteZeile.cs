/*
 * Declares five sealed, immutable records whose members are all strings. Two records compare equal
 * when every member matches.
 */
namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Same members as the reachability row, in the same order, plus Pfad and Bewertung.
/// </summary>
public sealed record MeshRouteZeile(string Ziel, string NaechsterHop, string Pfad, string Hops, string Latenz, string Sicherheit, string Bewertung);

public sealed record MeshErreichbarkeitZeile(string Ziel, string NaechsterHop, string Hops, string Latenz, string Sicherheit);
public sealed record Fb2LinkBakeNachbarZeile(string Rufzeichen, string Max, string Stabil, string Zuverlaessigkeit, string Ack, string Alter);
public sealed record Fb2LinkBakeMeshAnbindungZeile(string Von, string Nach, string Quelle, string Qualitaet, string Latenz, string Verlust, string Vertrauen, string Alter, string Modus);
public sealed record Fb2ModusZeile(string Kurz, string Name, string Bitrate, string Art, string Profil, string Dauer);
