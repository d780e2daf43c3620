using System;
using System.Collections.Generic;
using NumSharp;
using Pug.Utilities;
using Rhino.Geometry;

namespace Pug.Environments
{
    /// <summary>
    /// The classic cart-pole: a pole hinged on a cart that is pushed left or right along a track.
    /// The state is x, x_dot, theta, theta_dot.
    /// </summary>
    public class CartPoleEnv : IGrassPug
    {
        private const double Gravity = 9.8;
        private const double MassCart = 1.0;
        private const double MassPole = 0.1;
        private const double TotalMass = MassCart + MassPole;
        private const double HalfLength = 0.5;
        private const double PoleMassLength = MassPole * HalfLength;
        private const double ForceMag = 10.0;
        private const double Tau = 0.02;
        private const double XThreshold = 2.4;
        private const double ThetaThreshold = 12 * Math.PI / 180;

        private readonly Random random = new Random();

        public NDArray state;

        /// <summary>
        /// Draws each state value uniformly in -0.05..0.05, stores and returns the state.
        /// </summary>
        public NDArray Reset()
        {
            var values = new double[4];
            for (int i = 0; i < 4; i++)
            {
                values[i] = random.NextDouble() * 0.1 - 0.05;
            }
            state = np.array(values);
            return state;
        }

        /// <summary>
        /// Pushes the cart right (action 1) or left (action 0) and integrates one Euler step.
        /// </summary>
        public (NDArray, double, bool, Dictionary<string, object>) Step(int action)
        {
            double x = (double)state[0];
            double x_dot = (double)state[1];
            double theta = (double)state[2];
            double theta_dot = (double)state[3];

            double force = action == 1 ? ForceMag : -ForceMag;
            double cos = Math.Cos(theta);
            double sin = Math.Sin(theta);
            double temp = (force + PoleMassLength * theta_dot * theta_dot * sin) / TotalMass;
            double theta_acc = (Gravity * sin - cos * temp) / (HalfLength * (4.0 / 3.0 - MassPole * cos * cos / TotalMass));
            double x_acc = temp - PoleMassLength * theta_acc * cos / TotalMass;

            x += Tau * x_dot;
            x_dot += Tau * x_acc;
            theta += Tau * theta_dot;
            theta_dot += Tau * theta_acc;

            state = np.array(new[] { x, x_dot, theta, theta_dot });
            bool done = Math.Abs(x) > XThreshold || Math.Abs(theta) > ThetaThreshold;
            return (state, 1.0, done, new Dictionary<string, object>());
        }

        /// <summary>
        /// The cart as a closed rectangle on the track at x, and the pole as a line from the top of
        /// the cart, leaning by theta (positive to the right), in the XY plane with Y up.
        /// </summary>
        public List<object> Render(NDArray state, string mode)
        {
            double x = (double)state[0];
            double theta = (double)state[2];
            double halfWidth = 0.25;
            double height = 0.3;

            var cart = new Polyline(new[]
            {
                new Point3d(x - halfWidth, 0, 0),
                new Point3d(x + halfWidth, 0, 0),
                new Point3d(x + halfWidth, height, 0),
                new Point3d(x - halfWidth, height, 0),
                new Point3d(x - halfWidth, 0, 0),
            });
            var top = new Point3d(x, height, 0);
            var pole = new Line(top, new Point3d(x + 2 * HalfLength * Math.Sin(theta), height + 2 * HalfLength * Math.Cos(theta), 0));
            return new List<object> { cart, pole };
        }
    }
}
