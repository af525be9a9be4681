/*
 * Pairs a location id with an index; it holds data only, with no behavior.
 */
using System;
using Pelviria.Data;

namespace Pelviria
{
    public class ReceiveItemIndividualLocations
    {
        public int LocationId { get; set; }
        public int Index { get; set; }
    }
}
