// Working replacement of the maker's toolkit, called members only: complex numbers, clamping, shared random numbers.
using System;

namespace BGC.Mathematics
{
    public readonly struct Complex64
    {
        public double Real { get; }
        public double Imaginary { get; }

        public Complex64(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Magnitude => Math.Sqrt(Real * Real + Imaginary * Imaginary);
        public double Phase => Math.Atan2(Imaginary, Real);

        public static Complex64 FromPolarCoordinates(double magnitude, double phase) =>
            new Complex64(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));

        /// <summary>Re(z·e^(iθ)) = |z|·cos(θ + arg z).</summary>
        public double RealRotation(double angle) => Real * Math.Cos(angle) - Imaginary * Math.Sin(angle);

        public static Complex64 operator *(Complex64 a, Complex64 b) =>
            new Complex64(a.Real * b.Real - a.Imaginary * b.Imaginary, a.Real * b.Imaginary + a.Imaginary * b.Real);
    }

    public static class GeneralMath
    {
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }

            return value.CompareTo(max) > 0 ? max : value;
        }
    }

    /// <summary>Process-wide random numbers, safe from any thread.</summary>
    public static class CustomRandom
    {
        public static int Next() => Random.Shared.Next();

        public static int Next(int min, int maxExclusive) => Random.Shared.Next(min, maxExclusive);
    }
}

namespace BGC.Mathematics.Bessel
{
    using System.Collections.Generic;

    /// <summary>Cached Bessel coefficients by (order, argument), for sideband amplitudes.</summary>
    public class DoubleBesselCache
    {
        private readonly Dictionary<(int, double), double> values = new Dictionary<(int, double), double>();

        /// <summary>Modified Bessel function of the first kind, I_order(argument) (the sidebands of exp(β·sin θ)).</summary>
        public double GetBesselI(int order, double argument)
        {
            if (!values.TryGetValue((order, argument), out double value))
            {
                value = MathNet.Numerics.SpecialFunctions.BesselI(order, argument);
                values[(order, argument)] = value;
            }

            return value;
        }
    }
}
