/*
 * Record shape for saving learned mesh links together with a schema version and the save time.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record MeshTabelleDaten(int SchemaVersion, DateTimeOffset GespeichertAm, IReadOnlyList<MeshLink> GelernteLinks);
