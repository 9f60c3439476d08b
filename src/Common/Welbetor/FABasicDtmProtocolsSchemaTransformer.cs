using Fdt.Transformers;

namespace Welbetor.Transformer
{
    /// <summary>
    /// Reads the protocols of the FDT 1.2 DTMProtocols documents the frame writes, for protocols FDT 2.0 does not know
    /// (FA or proprietary ones): the fdt:BusCategories form is read as FDT 2.0 reads it.
    /// </summary>
    public class FABasicDtmProtocolsSchemaTransformer : BasicDtmProtocolsSchemaTransformer
    {
    }
}
