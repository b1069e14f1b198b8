/*
 * Holds a forward map and an inverse map over the same points; the inverse takes ys as its X
 * values, so LinearMap's constructor throws unless ys also strictly increase.
 */
using System;

namespace Privaren.Utilities {
    public class LinearBiMap<TX, TY> where TX : struct, IComparable<TX> where TY : struct, IComparable<TY> {
        protected readonly LinearMap<TX, TY> MapFromXtoY;
        protected readonly LinearMap<TY, TX> MapFromYtoX;

        protected LinearBiMap(ReadonlyArray<TX> xs, ReadonlyArray<TY> ys, Func<ReadonlyArray<TX>, ReadonlyArray<TY>, LinearMap<TX, TY>> createMapFromXtoY, Func<ReadonlyArray<TY>, ReadonlyArray<TX>, LinearMap<TY, TX>> createMapFromYtoX) {
            MapFromXtoY = createMapFromXtoY(xs, ys);
            MapFromYtoX = createMapFromYtoX(ys, xs);
        }
    }
}
