using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// The ecology audit's final-year stock ratio is the final stock over the stock when its last year
/// began; in a one-year audit that is the starting stock, the same baseline as the renewal ratio.
/// </summary>
public class EcologyAuditTests
{
    [Fact]
    public void AOneYearAuditMeasuresItsFinalYearFromTheStartingStock()
    {
        var audit = new EcologyAudit(new WorldGenerator(new WorldSettings { seed = "Audit-one-year", mode = "Temperate" }), 20, 1);
        while (!audit.Done) audit.Day();
        Assert.Equal(365, audit.result.testedDays);
        Assert.Equal(audit.result.renewalRatio, audit.result.finalYearStockRatio);
    }
}
