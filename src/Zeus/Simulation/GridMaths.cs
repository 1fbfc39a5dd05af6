/*
 * Computes integer square roots by Newton's method: TestRoot takes one step and SquareRoot repeats
 * it until the guess stops changing, so 10 goes 5, 3, 3 and returns 3.
 */
namespace Zeus.Simulation
{
    /// <summary>
    /// Simple helper class for some maths funcitons that work on grid positions.
    /// </summary>
    public class GridMaths
    {
        public static int SquareRoot(int x)
        {
            int bestGuess = x;
            int guess = TestRoot(x, 1, bestGuess);

            while (guess != bestGuess)
            {
                bestGuess = guess;
                guess = TestRoot(x, guess, bestGuess);
            }
            
            return guess;
        }

        public static int TestRoot(int x, int guess, int bestGuess)
        {
            var estimate = x / guess;

            var nextGuess = (estimate + guess) / 2;

            // Clamping to the previous guess stops integer rounding from oscillating; for x = 3
            // the step from 1 would give 2, so 1 is kept and returned.
            if (nextGuess > bestGuess)
            {
                return bestGuess;
            }
            else
            {
                return nextGuess;
            }
        }
    }
}
