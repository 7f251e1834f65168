/*
 * Holds one acceptance result for a transfer mode: its status, packet and return-path quality,
 * evidence and next step.
 */
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed record Fb2DirektAudioKernmodusAbnahmePunkt(
    Fb2UebertragungsModus Modus,
    string ModusName,
    string Status,
    double PaketQualitaet,
    double RueckwegQualitaet,
    string Nachweis,
    string NaechsteAktion);
