using System;

internal sealed class ItemEta
{
    internal sealed class ItemEtaRecord
    {
    }
}
