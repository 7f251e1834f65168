/*
 * Builds short compression summaries for status text by passing the compression type, original
 * size and transmitted size from packets, FB2 frames or file chunks to
 * NutzdatenKompression.FormatiereBilanz. FB2 frame text is decoded before it can be summarized.
 * MitKompressionsHinweis appends a non-blank summary to a message.
 */
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Cat;
using System.Linq;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private static string BereinigeLiveText(string text, string ersatz)
    {
        // A null input becomes empty before trimming, so null, empty and whitespace-only text all
        // yield the fallback.
        var bereinigt = (text ?? string.Empty).Trim();
        return string.IsNullOrWhiteSpace(bereinigt)
            ? ersatz
            : bereinigt;
    }

    private static string FormatiereKompressionsHinweis(KodiertesFunkbrueckePaket paket)
    {
        return NutzdatenKompression.FormatiereBilanz(
            paket.Kompression,
            paket.OriginalBytes,
            paket.UebertrageneBytes);
    }

    private static string FormatiereKompressionsHinweis(DekodiertesFunkbrueckePaket paket)
    {
        return NutzdatenKompression.FormatiereBilanz(
            paket.Kompression,
            paket.OriginalBytes,
            paket.UebertrageneBytes);
    }

    private static string FormatiereKompressionsHinweis(Fb2Rahmen rahmen)
    {
        return NutzdatenKompression.FormatiereBilanz(
            rahmen.Kopf.Kompression,
            rahmen.Kopf.NutzdatenBytes,
            rahmen.Kopf.UebertrageneNutzdatenBytes);
    }

    private static string ErmittleFb2KompressionsHinweis(string rahmenText)
    {
        // A failed decode or null frame gives an empty hint, which MitKompressionsHinweis then
        // leaves out.
        return Fb2RahmenCodec.VersucheDekodieren(rahmenText, out var rahmen, out _) && rahmen is not null
            ? FormatiereKompressionsHinweis(rahmen)
            : string.Empty;
    }

    private static string FormatiereDateiKompressionsHinweis(IReadOnlyList<DateiChunkNutzlast> chunks)
    {
        // Only the first chunk's totals are read; an empty list gives no hint.
        var chunk = chunks.FirstOrDefault();
        if (chunk is null)
        {
            return string.Empty;
        }

        // Any label other than "Brotli", in any casing, counts as uncompressed.
        var kompressionsart = chunk.Kompression.Equals("Brotli", StringComparison.OrdinalIgnoreCase)
            ? NutzdatenKompressionsart.Brotli
            : NutzdatenKompressionsart.Keine;
        // A non-positive transmitted total falls back to the original size, e.g. 0 with
        // BytesGesamt 4096 gives 4096.
        var uebertrageneBytes = chunk.UebertrageneBytesGesamt > 0
            ? chunk.UebertrageneBytesGesamt
            : chunk.BytesGesamt;
        return NutzdatenKompression.FormatiereBilanz(
            kompressionsart,
            chunk.BytesGesamt,
            uebertrageneBytes);
    }

    private static string MitKompressionsHinweis(string text, string kompressionsHinweis)
    {
        // A blank hint leaves the text unchanged.
        return string.IsNullOrWhiteSpace(kompressionsHinweis)
            ? text
            : text + " " + kompressionsHinweis;
    }
}
