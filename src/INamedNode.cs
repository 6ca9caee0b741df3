/*
 * A named holder of a list of PatternFill items and one current PatternFill.
 */
using System.Collections.Generic;

internal interface INamedNode
{
    List<PatternFill> GetItems();
    void SetItems(List<PatternFill> value);
    string Name { get; set; }
    PatternFill GetCurrent();
    void SetCurrent(PatternFill value);
}
