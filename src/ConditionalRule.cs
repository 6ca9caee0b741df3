using System;

internal sealed class ConditionalRule
{
    internal sealed class ConditionalRuleList
    {
    }
}
