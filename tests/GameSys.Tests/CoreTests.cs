using System.Collections.Generic;
using Xunit;

public class CoreTests
{
    class CItem : CChainElement
    {
        public int m_Value;
        public CItem(int Value) { m_Value = Value; }
    }

    static List<int> Values(CChainList List)
    {
        var Result = new List<int>();
        foreach (CItem Item in List)
        {
            Result.Add(Item.m_Value);
        }
        return Result;
    }

    [Fact]
    public void ChainListKeepsOrderThroughAddsAndRemoves()
    {
        var List = new CChainList();
        var Two = new CItem(2);
        List.AddEnd(Two);
        List.Add(new CItem(1));                 // at the head
        List.AddEnd(new CItem(4));
        List.AddAfter(new CItem(3), Two);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Values(List));
        List.Remove(0);                         // the head moves on
        List.Remove(Two);
        Assert.Equal(new[] { 3, 4 }, Values(List));
        Assert.Equal(2, List.Count);
        Assert.Equal(1, List.GetIndex(List.GetLast()));
    }
}
