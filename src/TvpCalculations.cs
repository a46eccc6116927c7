using System;

namespace zenvaRex
{
    /// <summary>
    /// Seawater property calculations. Formulas follow UNESCO Technical Papers in Marine
    /// Science 44 (Fofonoff and Millard, 1983). Pressures are in dBar, temperatures in degrees C,
    /// salinities in PSU and conductivities in mS/cm.
    /// </summary>
    public sealed class TvpCalculations
    {
        public static readonly TvpCalculations instance = new TvpCalculations();
        /// <summary>
        /// The empty static constructor defers creating instance until the type is first used.
        /// </summary>
        static TvpCalculations()
        {

        }
        private TvpCalculations()
        {

        }
        public static TvpCalculations Instance
        {
            get { return instance; }
        }

        /// <summary>Conductivity of standard seawater (S 35, 15 C, 0 dBar), C(35,15,0), in mS/cm.</summary>
        public const double StandardConductivity = 42.914;

        /// <summary>Depth in metres from pressure and latitude (UNESCO 1983, Saunders and Fofonoff 1976).</summary>
        public double calc_unesco_depth(double pressure, double latitude)
        {
            double x = Math.Sin(latitude / 57.29578);
            x *= x;
            double gravity = 9.780318 * (1.0 + (5.2788e-3 + 2.36e-5 * x) * x) + 1.092e-6 * pressure;
            double p = pressure;
            return ((((-1.82e-15 * p + 2.279e-10) * p - 2.2512e-5) * p + 9.72659) * p) / gravity;
        }

        /// <summary>Practical salinity from conductivity (PSS-78, UNESCO 1983 SAL78).</summary>
        public double Salinity(double temperature, double pressure, double conductivity)
        {
            double t = temperature, p = pressure;
            double r = conductivity / StandardConductivity;
            // rt: conductivity ratio of standard seawater at t relative to 15 C.
            double rt = (((1.0031e-9 * t - 6.9698e-7) * t + 1.104259e-4) * t + 2.00564e-2) * t + 0.6766097;
            // Rp: pressure correction.
            double rp = 1.0 + p * (2.070e-5 + p * (-6.370e-10 + p * 3.989e-15))
                / (1.0 + t * (3.426e-2 + t * 4.464e-4) + r * (4.215e-1 - 3.107e-3 * t));
            double rtt = Math.Sqrt(Math.Abs(r / (rp * rt)));
            double dt = t - 15.0;
            double ds = dt / (1.0 + 0.0162 * dt)
                * (((((-0.0144 * rtt + 0.0636) * rtt - 0.0375) * rtt - 0.0066) * rtt - 0.0056) * rtt + 0.0005);
            return ((((2.7081 * rtt - 7.0261) * rtt + 14.0941) * rtt + 25.3851) * rtt - 0.1692) * rtt + 0.0080 + ds;
        }

        /// <summary>Conductivity (mS/cm) giving the salinity at t and p: PSS-78 inverted by bisection.</summary>
        public double Conductivity(double salinity, double temperature, double pressure)
        {
            double lo = 0.0, hi = 100.0;
            // Salinity rises with conductivity; widen the bracket until it holds the target.
            for (int i = 0; i < 20 && Salinity(temperature, pressure, hi) < salinity; i++)
            {
                lo = hi;
                hi *= 2.0;
            }
            for (int i = 0; i < 100 && hi - lo > 1e-10; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (Salinity(temperature, pressure, mid) < salinity) lo = mid; else hi = mid;
            }
            return 0.5 * (lo + hi);
        }

        /// <summary>Speed of sound in m/s (Chen and Millero 1977, as in UNESCO 1983).</summary>
        public double SoundSpeed(double temperature, double pressure, double salinity)
        {
            double t = temperature, s = salinity;
            double p = pressure / 10.0; // bars
            double cw = ((((3.1464e-9 * t - 1.47800e-6) * t + 3.3420e-4) * t - 5.80852e-2) * t + 5.03711) * t + 1402.388
                + p * ((((-6.1185e-10 * t + 1.3621e-7) * t - 8.1788e-6) * t + 6.8982e-4) * t + 0.153563)
                + p * p * ((((1.0405e-12 * t - 2.5335e-10) * t + 2.5974e-8) * t - 1.7107e-6) * t + 3.1260e-5)
                + p * p * p * ((-2.3643e-12 * t + 3.8504e-10) * t - 9.7729e-9);
            double a = (((-3.21e-8 * t + 2.006e-6) * t + 7.164e-5) * t - 1.262e-2) * t + 1.389
                + p * ((((-2.0122e-10 * t + 1.0507e-8) * t - 6.4885e-8) * t - 1.2580e-5) * t + 9.4742e-5)
                + p * p * (((7.988e-12 * t - 1.6002e-10) * t + 9.1041e-9) * t - 3.9064e-7)
                + p * p * p * ((-3.389e-13 * t + 6.649e-12) * t + 1.100e-10);
            double b = -1.922e-2 - 4.42e-5 * t + p * (7.3637e-5 + 1.7945e-7 * t);
            double d = 1.727e-3 - 7.9836e-6 * p;
            return cw + a * s + b * s * Math.Sqrt(Math.Abs(s)) + d * s * s;
        }

        /// <summary>Salinity whose sound speed at t and p equals soundSpeed: Chen and Millero inverted
        /// by bisection over 0..45 PSU (results clamp to that range).</summary>
        public double SalinityDASHThirdOrder(double temperature, double pressure, double soundSpeed)
        {
            double lo = 0.0, hi = 45.0;
            // Sound speed rises with salinity; 40 halvings of 45 PSU leave about 4e-11 PSU.
            for (int i = 0; i < 40; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (SoundSpeed(temperature, pressure, mid) < soundSpeed) lo = mid; else hi = mid;
            }
            return 0.5 * (lo + hi);
        }

        /// <summary>Density in kg/m3 (EOS-80 with the secant bulk modulus, UNESCO 1983).</summary>
        public double Density(double temperature, double pressure, double salinity)
        {
            double t = temperature, s = salinity;
            double p = pressure / 10.0; // bars
            double s15 = s * Math.Sqrt(Math.Abs(s));
            // Density at one atmosphere.
            double rhoW = ((((6.536332e-9 * t - 1.120083e-6) * t + 1.001685e-4) * t - 9.095290e-3) * t + 6.793952e-2) * t + 999.842594;
            double rho0 = rhoW
                + s * ((((5.3875e-9 * t - 8.2467e-7) * t + 7.6438e-5) * t - 4.0899e-3) * t + 0.824493)
                + s15 * ((-1.6546e-6 * t + 1.0227e-4) * t - 5.72466e-3)
                + 4.8314e-4 * s * s;
            // Secant bulk modulus K(S,t,p) = K(S,t,0) + A p + B p^2.
            double k0 = ((((-5.155288e-5 * t + 1.360477e-2) * t - 2.327105) * t + 148.4206) * t + 19652.21)
                + s * (((-6.1670e-5 * t + 1.09987e-2) * t - 0.603459) * t + 54.6746)
                + s15 * ((-5.3009e-4 * t + 1.6483e-2) * t + 7.944e-2);
            double a = (((-5.77905e-7 * t + 1.16092e-4) * t + 1.43713e-3) * t + 3.239908)
                + s * ((-1.6078e-6 * t - 1.0981e-5) * t + 2.2838e-3)
                + 1.91075e-4 * s15;
            double b = ((5.2787e-8 * t - 6.12293e-6) * t + 8.50935e-5)
                + s * ((9.1697e-10 * t + 2.0816e-8) * t - 9.9348e-7);
            double k = k0 + (a + b * p) * p;
            return rho0 / (1.0 - p / k);
        }
    }
}
