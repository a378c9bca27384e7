using CymeMex.ViewModels;
using CymeMex.Device.Mappings;

public class ProbeTests
{
    [Fact]
    public void Text() => Assert.Equal("Fixed", MappingText.Kind(MappingEntry.Fixed(3), 1));
}
