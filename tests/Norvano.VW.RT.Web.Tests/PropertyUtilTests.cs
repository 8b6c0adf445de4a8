/*
 * Checks the two-way mapping between property names and their short codes, and the reset
 * properties, which have no short code and map back to the set property they undo.
 */
using System;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Utility;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    public class PropertyUtilTests
    {
        [Fact]
        public void ShortNamesMapBothWays()
        {
            foreach (PropertyNames name in new[] { PropertyNames.Enable, PropertyNames.Visible, PropertyNames.SetCaption, PropertyNames.SetTabStyle })
                Assert.Equal(name, PropertyUtil.GetPropertyName(PropertyUtil.GetPropertyShortName(name)));
            // Pins one code exactly, since a round trip alone would pass with any set of unique
            // codes.
            Assert.Equal("sv", PropertyUtil.GetPropertyShortName(PropertyNames.Visible));
        }

        [Fact]
        public void ResetPropertiesHaveNoShortNameAndPairWithTheirSetProperty()
        {
            Assert.Throws<Exception>(() => PropertyUtil.GetPropertyShortName(PropertyNames.ResetForegroundColor));
            Assert.Throws<Exception>(() => PropertyUtil.GetPropertyName("xx"));
            Assert.True(PropertyUtil.IsNegationProperty(PropertyNames.ResetBackGroundColor));
            Assert.Equal(PropertyNames.SetForegroundColor, PropertyUtil.GetSetPropertyForReset(PropertyNames.ResetForegroundColor));
            // A property that is not a reset pairs with None.
            Assert.Equal(PropertyNames.None, PropertyUtil.GetSetPropertyForReset(PropertyNames.Visible));
        }
    }
}
