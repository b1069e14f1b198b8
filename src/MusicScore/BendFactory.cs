/*
 * Turns the MusicXML bend elements attached to one note into a single Guitar Pro bend. The type is
 * chosen from the order of bends, prebends and releases, the value comes from the largest bend
 * alter, and the points form a curve. The curve is built by expanding each element into points
 * with relative alters, filling unknown beat locations by even interpolation, keeping one point
 * per location and summing the alters into absolute values. An empty list gives null, which also
 * keeps BendPoints from indexing an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicXMLUtils.Structure;

namespace MusicScore {
    public static class BendFactory {
        public static PhoneGuitarTab.Tablature.GuitarPro.Bend Create(IList<Bend> core) {
            if (core.Count == 0) {
                return null;
            }

            return new PhoneGuitarTab.Tablature.GuitarPro.Bend {
                Type = BendType(core),
                Value = BendValue(core),
                Points = BendPoints(core)
            };
        }

        /// <summary>
        /// Example: bend, release, bend has two plain bends and a release, so it gives
        /// BendReleaseBend. A prebend in first place decides the type before any other check.
        /// </summary>
        private static PhoneGuitarTab.Tablature.GuitarPro.BendType BendType(IList<Bend> core) {
            var firstCore = core.First();
            if (firstCore.IsPrebend()) {
                if (core.Any(bend => bend.IsRelease())) {
                    return PhoneGuitarTab.Tablature.GuitarPro.BendType.PrebendRelease;
                }
                return PhoneGuitarTab.Tablature.GuitarPro.BendType.Prebend;
            }
            if (firstCore.IsRelease()) {
                return PhoneGuitarTab.Tablature.GuitarPro.BendType.ReleaseDown;
            }
            if (core.Any(bend => bend.IsRelease())) {
                if (core.Count(bend => bend.IsBend()) >= 2) {
                    return PhoneGuitarTab.Tablature.GuitarPro.BendType.BendReleaseBend;
                }
                return PhoneGuitarTab.Tablature.GuitarPro.BendType.BendRelease;
            }
            return PhoneGuitarTab.Tablature.GuitarPro.BendType.Bend;
        }

        private static int BendValue(IList<Bend> core) {
            return ConvertBendAlter(core.Max(bend => bend.AbsoluteBendAlter()));
        }

        private static PhoneGuitarTab.Tablature.GuitarPro.BendPoint[] BendPoints(IList<Bend> core) {
            var bendPointCore = new List<FakePoint>(core.SelectMany(bend => FakePoint.Create(bend)));
            // Index 0 must carry a location, because interpolation reads the point before each
            // gap. A leading origin at 0 is added unless the first point already sits at 0, and
            // the closing point at 100 gives every gap a known end.
            if (bendPointCore[0].Location == null || bendPointCore[0].Location > 0) {
                bendPointCore.Insert(0, new FakePoint(0, 0));
            }
            bendPointCore.Add(new FakePoint(0, 100));

            while (true) {
                var endNull = bendPointCore.FindIndex(point => point.Location == null);
                if (endNull == -1) {
                    break;
                }
                var lastBeat = bendPointCore.FindIndex(endNull + 1, point => point.Location != null);
                var endLocation = bendPointCore[lastBeat].Location.Value;
                var startLocation = bendPointCore[endNull - 1].Location.Value;
                // The step divides the span by the number of intervals: a known 0, two nulls, then
                // 100 gives about 33.33 and 66.67 for the nulls.
                var addRelativeAlter = (endLocation - startLocation) / (lastBeat - endNull + 1);
                var locationSum = startLocation;
                for (; endNull != lastBeat; endNull++) {
                    locationSum += addRelativeAlter;
                    bendPointCore[endNull].Location = locationSum;
                }
            }
            var bendValue = (decimal)0.0;
            // Groups keep first-appearance order. In each group the point with the largest
            // absolute relative alter wins and the others are dropped, so their alters never enter
            // the running total bendValue, which each GetBendPoint call advances in turn.
            return bendPointCore.GroupBy(corePoint => corePoint.Location)
                .Select(point => point.OrderBy(corePoint => Math.Abs(corePoint.RelativeAlter)).Last())
                .Select(point => point.GetBendPoint(ref bendValue)).ToArray();
        }

        private static bool IsBend(this Bend bend) {
            return bend.Item == null;
        }

        private static bool IsRelease(this Bend bend) {
            return bend.Item != null &&
                bend.ItemElementName == ItemChoiceType1.Release;
        }

        private static bool IsPrebend(this Bend bend) {
            return bend.Item != null &&
                bend.ItemElementName == ItemChoiceType1.PreBend;
        }

        /// <summary>
        /// Rounds twice the alter to an integer and scales by 25: an alter of 1 gives 50 and 2
        /// gives 100. Decimal Math.Round uses banker's rounding, so 0.25 gives 0 and 0.75 gives 50.
        /// </summary>
        private static int ConvertBendAlter(decimal bendAlter) {
            var convert = Math.Abs((int)Math.Round(bendAlter * 2));
            return convert * 25;
        }

        private static decimal AbsoluteBendAlter(this Bend bend) {
            return Math.Abs(bend.BendAlter);
        }

        private class FakePoint {
            public readonly decimal RelativeAlter;
            public decimal? Location;

            public FakePoint(decimal relativeAlter, decimal? location) {
                RelativeAlter = relativeAlter;
                Location = location;
            }

            public static IEnumerable<FakePoint> Create(Bend bend) {
                if (bend.IsPrebend()) {
                    yield return new FakePoint(-bend.BendAlter, 0);
                }
                yield return new FakePoint(new decimal(0.0), bend.FirstBeatSpecified ? bend.FirstBeat : (decimal?)null);
                yield return new FakePoint(bend.BendAlter, bend.LastBeatSpecified ? bend.LastBeat : (decimal?)null);
            }

            public PhoneGuitarTab.Tablature.GuitarPro.BendPoint GetBendPoint(ref decimal currentValue) {
                currentValue += RelativeAlter;
                return new PhoneGuitarTab.Tablature.GuitarPro.BendPoint{
                    Value = ConvertBendAlter(currentValue),
                    Position = ConvertLocation(Location.Value)
                };
            }

            /// <summary>
            /// Maps a location from 0 to 100 onto 0 to 60, truncating: 50 gives 30.
            /// </summary>
            private static int ConvertLocation(decimal location) {
                return (int)(60 * location / 100);
            }
        }
    }
}
