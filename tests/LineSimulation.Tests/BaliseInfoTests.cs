/*
 * Deserialises the shipped BaliseInfo.xml into a List<Balise> and checks each balise's ToString
 * text, in file order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LineSimulation;
using Xunit;

namespace LineSimulation.Tests
{
    public class BaliseInfoTests
    {
        /// <summary>
        /// Reads the shipped BaliseInfo.xml as SimTrainManager.LoadBalises does.
        /// </summary>
        [Fact]
        public void ShippedBaliseInfoGivesEachBaliseWithItsParent()
        {
            List<Balise> balises;
            // The relative path resolves against the working directory, so the file must be
            // present there.
            using (StreamReader sr = new StreamReader("BaliseInfo.xml"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Balise>));
                balises = serializer.Deserialize(sr) as List<Balise>;
            }

            // Sequence equality checks order and count as well as each text.
            Assert.Equal(new[]
            {
                "T1-1 / T1 1", "T1-2 / T1 1",
                "1DG-1 / 1DG 4", "1DG-2 / 1DG 4", "1DG-3 / 1DG 4",
                "T2-1 / T2 2", "T2-2 / T2 2",
                "T3-1 / T3 3", "T3-2 / T3 3",
            }, balises.Select(b => b.ToString()));
        }
    }
}
