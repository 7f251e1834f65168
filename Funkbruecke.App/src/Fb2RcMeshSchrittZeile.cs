/*
 * Holds six immutable row types, each a sealed positional record made only of strings, with
 * value-based equality from the record feature; no logic, shared state or call order is involved.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core;
using Funkbruecke.Infrastructure;
using System.IO.MemoryMappedFiles;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// The four records shaped Nummer, Bereich, Status, Nachweis stay separate types, so rows of
/// different kinds never compare equal even with identical values.
/// </summary>
public sealed record Fb2RcMeshSchrittZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis);

public sealed record Fb2RcFb2lSchrittZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis);

public sealed record Fb2RcPaketartenSchrittZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis);

public sealed record Fb2RcModusSchrittZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis);

/// <summary>
/// Replaces Bereich and Nachweis with Name, Bewertung and NaechsteAktion.
/// </summary>
public sealed record Fb2LiveRxSchrittZeile(
    string Nummer,
    string Name,
    string Status,
    string Bewertung,
    string NaechsteAktion);

/// <summary>
/// Each step also carries Bedienung and Erwartung beside Status and NaechsteAktion.
/// </summary>
public sealed record Fb2ZweiFensterSchrittZeile(
    string Nummer,
    string Schritt,
    string Status,
    string Bedienung,
    string Erwartung,
    string NaechsteAktion);
