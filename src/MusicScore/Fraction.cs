/*
 * A fraction of two ints with a nonzero denominator: Simplify divides both parts by their GCD,
 * MultiplyBy reduces before and after multiplying, and ApplyTo scales an int, giving null when the
 * result isn't whole.
 */
using System;

namespace MusicScore
{
	public struct Fraction
	{
		public readonly int Numerator;
		public readonly int Denominator;

		public Fraction(int numerator, int denominator)
		{
			if (denominator == 0) {
				throw new ArgumentException("Denominator can't be zero.");
			}
			Numerator = numerator;
			Denominator = denominator;
		}

		public Fraction MultiplyBy(Fraction other)
		{
			// Reducing first keeps the products small: 2/4 times 4/6 becomes 1/2 times 2/3, giving
			// 2/6 and then 1/3.
			Fraction left = Simplify();
			Fraction right = other.Simplify();
			Fraction product = new Fraction(left.Numerator * right.Numerator, left.Denominator * right.Denominator);
			return product.Simplify();
		}

		/// <summary>
		/// Simplify fraction using greatest common divisor (GCD).
		/// </summary>
		public Fraction Simplify()
		{
			if (Denominator == Numerator) {
				return Unit;
			}
			// Signs are kept as given, so 3/-6 becomes 1/-2, and 0/5 becomes 0/1.
			var gcd = Gcd(Numerator, Denominator);
			return new Fraction(Numerator / gcd, Denominator / gcd);
		}

		public int? ApplyTo(int number)
		{
			// Multiplying before dividing: 3/4 of 8 is 24/4 = 6, while 3/4 of 6 is 18, not
			// divisible by 4, so null.
			number *= Numerator;
			return IsDivisible(number, Denominator) ? number / Denominator : (int?)null;
		}

		public override string ToString()
		{
			return Numerator + "/" + Denominator;
		}

		public static readonly Fraction Unit = new Fraction(1, 1);
		
		public static bool IsDivisible(int number, int quotient)
		{
			return number % quotient == 0;
		}

		public static Fraction PowerOfTwoFraction(int power)
		{
			if (power == 0) {
				return Unit;
			}
			// A power of 3 gives 8/1 and a power of -2 gives 1/4.
			if (power > 0) {
				return new Fraction((int)Math.Pow(2, power), 1);
			} else {
				return new Fraction(1, (int)Math.Pow(2, -power));
			}
		}

		static int Gcd(int left, int right)
		{
			left = Math.Abs(left);
			right = Math.Abs(right);
			// Remainder loop: once one side reaches zero, the other holds the GCD.
			while (left != 0 && right != 0) {
				if (left > right) {
					left = left % right;
				} else {
					right = right % left;
				}
			}
			return left == 0 ? right : left;
		}
	}
}
