using System.Xml;
using PELLERIX.Common;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// getElements looks only at direct children, so the Groups element nested in Users is not
        /// counted: 2, not 3.
        /// </summary>
        [Fact]
        public void HelperFindsOnlyDirectChildrenByName()
        {
            XmlDocument doc = Helper.createEmptyDocument();
            Assert.IsType<XmlDeclaration>(doc.FirstChild);
            doc.LoadXml("<KWTDBExport><Users><Groups/></Users><Groups/><Groups/></KWTDBExport>");
            Assert.Equal(2, Helper.getElements(doc.DocumentElement, "Groups").Count);
            Assert.Empty(Helper.getElements(doc.DocumentElement, "User"));
        }

        [Fact]
        public void AvMinMaxSkipsTheExcludedValue()
        {
            // An AvMinMax with no values averages 0.
            AvMinMax values = new AvMinMax();
            Assert.Equal(0, values.Average);
            values.ExcludeValue = 0;
            foreach (double v in new[] { 4.0, 0.0, -2.0, 10.0 })
            {
                values.addValue(v);
            }
            // The 0 is skipped as the excluded value, so the average is (4 - 2 + 10) / 3 = 4. The
            // -2 still counts as the minimum.
            Assert.Equal(4, values.Average, 9);
            Assert.Equal(-2, values.Minimum);
            Assert.Equal(10, values.Maximum);
        }
    }
}
