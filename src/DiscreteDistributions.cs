/*
 * Computes binomial and hypergeometric probabilities in double precision: point probabilities,
 * lower-tail cumulative probabilities, a binomial quantile search and binomial coefficients. The
 * large-size binomial routines treat the term at floor(p·n) as 1. They walk outward using the
 * ratio between neighbouring terms until additions stop changing the running sum, then divide the
 * wanted part by the total. BinomialQuantile calls BinomialCdf repeatedly. The hypergeometric CDF
 * starts from HypergeometricPmf and steps to neighbouring terms with the private ratio helpers,
 * switching to a log form when the probability underflows. Combinations feeds both the small-size
 * binomial point probability and the small-population hypergeometric formula.
 */
using System;

internal class DiscreteDistributions
{
    /// <summary>
    /// Returns P(X ≤ successes) for X ~ Binomial(trials, probability). Negative successes,
    /// probability outside [0,1] or successes &gt; trials give NaN. successes == trials gives 1
    /// without any summing.
    /// </summary>
    internal static double BinomialCdf(int successes, int trials, double probability)
    {
        if (successes >= 0 && probability >= 0.0 && probability <= 1.0)
        {
            if (successes < trials)
            {
                // Every term is kept relative to the term at this index, which counts as 1.
                // cumulative starts with that 1 only when this index is itself at or below
                // successes.
                int mode = (int)(probability * trials);
                double total = 1.0;
                double cumulative = mode <= successes ? 1.0 : 0.0;
                double failure = 1.0 - probability;
                double term = 1.0;
                double middleSum = 0.0;
                int i = mode + 1;
                while (i <= successes)
                {
                    // The ratio P(i)/P(i-1) = (n-i+1)p/(i·q) turns term into the relative
                    // probability at i. middleSum collects the terms for mode < i ≤ successes.
                    term *= (trials - i + 1) * probability / (double)(i * failure);
                    double sum = middleSum + term;
                    // Once a term no longer changes the sum, the terms above it are too small to
                    // matter. Setting i to trials lets the upper-tail loop below run at most once.
                    if (!(sum > middleSum))
                    {
                        i = trials;
                        break;
                    }
                    middleSum = sum;
                    ++i;
                }
                // Terms from mode up to successes belong both to the normalising total and to the
                // cumulative part.
                total += middleSum;
                cumulative += middleSum;
                // Terms above successes go only into the total. When mode > successes the first
                // loop did not run, so this loop starts right after mode.
                while (i <= trials)
                {
                    term *= (trials - i + 1) * probability / (double)(i * failure);
                    double sum = total + term;
                    if (!(sum > total))
                        break;
                    total = sum;
                    ++i;
                }
                // The downward pass uses the inverse ratio P(i)/P(i+1) = (i+1)q/((n-i)p). This
                // first loop covers indexes strictly between successes and mode, which count only
                // toward the total.
                term = 1.0;
                i = mode - 1;
                bool converged = false;
                while (i > successes)
                {
                    term *= (i + 1) * failure / (double)((trials - i) * probability);
                    --i;
                    double sum = total + term;
                    if (!(sum > total))
                    {
                        converged = true;
                        break;
                    }
                    total = sum;
                }
                // Once those terms stop mattering to the total, term keeps shrinking toward
                // successes without being summed. If it drops below the 2.2250738585072014E-308
                // threshold first, the lower tail cannot contribute and the current ratio is
                // returned.
                if (converged)
                {
                    while (i > successes)
                    {
                        term *= (i + 1) * failure / (double)((trials - i) * probability);
                        if (!(term >= 2.2250738585072014E-308))
                            return cumulative / total;
                        --i;
                    }
                }
                // Terms at or below successes add to both cumulative and total until they fall
                // below the threshold or stop changing the sum.
                while (i >= 0)
                {
                    term *= (i + 1) * failure / (double)((trials - i) * probability);
                    if (!(term >= 2.2250738585072014E-308))
                        break;
                    double sum = cumulative + term;
                    if (!(sum > cumulative))
                        break;
                    cumulative = sum;
                    total += term;
                    --i;
                }
                // Example with trials 4 and p 0.5: mode is 2 and the relative terms for 0..4 are
                // 1/6, 4/6, 1, 4/6, 1/6, so total is 16/6. With successes 1, cumulative is 5/6 and
                // the result is 5/16.
                return cumulative / total;
            }
            if (successes == trials)
                return 1.0;
        }
        return double.NaN;
    }

    /// <summary>
    /// Returns the binomial coefficient C(count, chosen) as a double. count == chosen ≥ 0 gives 1,
    /// and chosen 0 or 1 gives 1 or count. Negative chosen or count &lt; chosen gives NaN.
    /// </summary>
    internal static double Combinations(int count, int chosen)
    {
        if (count > chosen)
        {
            // Uses the symmetry C(n,k) = C(n,n-k), so for example C(200,197) is computed as
            // C(200,3).
            if (count < chosen * 2)
                chosen = count - chosen;
            if (chosen >= 2)
            {
                if (count <= 170)
                    return MathHelper.Factorial(count) / (MathHelper.Factorial(chosen) * MathHelper.Factorial(count - chosen));
                if (chosen <= 514)
                {
                    if (count <= 8192)
                    {
                        // result starts as the first factor n. Each pass multiplies the next four
                        // numerator factors over the next four divisors, and the switch finishes
                        // the last one to three factors. For count 200 and chosen 3, divisor 2
                        // leaves difference 1, giving 199·198/(2·3)·200 = 1313400.
                        double result = count;
                        --count;
                        int divisor = 2;
                        while (true)
                        {
                            switch (chosen - divisor)
                            {
                                // Difference -1 arises when the previous four-factor block used up
                                // exactly the last factors, as with chosen 5 after one block over
                                // divisors 2..5.
                                case -1:
                                    return result;
                                case 0:
                                    return count / (double)divisor * result;
                                case 1:
                                    return count * (double)(count - 1) / (divisor * (double)(divisor + 1)) * result;
                                case 2:
                                    return count * (double)(count - 1) * (count - 2) / (divisor * (double)(divisor + 1) * (divisor + 2)) * result;
                                default:
                                    result = count * (double)(count - 1) * (count - 2) * (count - 3) / (divisor * (double)(divisor + 1) * (divisor + 2) * (divisor + 3)) * result;
                                    divisor += 4;
                                    count -= 4;
                                    break;
                            }
                        }
                    }
                    // Above 8192 the factors go one at a time. After step index the product equals
                    // C(n, index), so intermediates follow binomial values rather than a raw
                    // falling factorial.
                    double product = count;
                    for (int index = 2; index <= chosen; ++index)
                        product *= (count = count - 1) / (double)index;
                    return product;
                }
            }
            else if (chosen >= 0)
                return chosen == 0 ? 1.0 : count;
        }
        else if (count == chosen && chosen >= 0)
            return 1.0;
        return double.NaN;
    }

    /// <summary>
    /// Returns the point probability P(X = successes) for Binomial(trials, probability), not a sum,
    /// and NaN for invalid arguments or successes &gt; trials.
    /// </summary>
    internal static double BinomialCumulativeSum(int successes, int trials, double probability)
    {
        if (successes >= 0 && trials >= successes && probability >= 0.0 && probability <= 1.0)
        {
            double failure = 1.0 - probability;
            // This is the direct form q^(n-k)·p^k. When it is not positive, for example after
            // underflow, that value is returned as the result.
            double term = MathHelper.Power(failure, trials - successes) * MathHelper.Power(probability, successes);
            if (term > 0.0)
            {
                // Below 1030 trials, the chosen value folded inside Combinations is at most 514,
                // so Combinations always reaches its factorial or product paths.
                if (trials < 1030)
                {
                    return term * DiscreteDistributions.Combinations(trials, successes);
                }
                int mode = (int)(probability * trials);
                double total = 1.0;
                // target holds the relative term at successes. The initial 1 survives only when
                // mode equals successes, because every other case overwrites it below.
                double target = mode <= successes ? 1.0 : 0.0;
                term = 1.0;
                int i = mode;
                // Terms strictly between mode and successes only build the total. Once one falls
                // below the threshold, the term at successes is smaller still, so that tiny value
                // itself is returned.
                while (++i < successes)
                {
                    term *= (trials - i + 1) * probability / (double)(i * failure);
                    if (!(term >= 2.2250738585072014E-308))
                        return term;
                    total += term;
                }
                // Reached only when successes > mode: computes the term at successes and records
                // it as target.
                if (i == successes)
                {
                    term *= (trials - i + 1) * probability / (double)(i * failure);
                    target = term;
                    total += term;
                    ++i;
                }
                // The tail above successes, or above mode, is added to total until it stops
                // changing the sum.
                while (i <= trials)
                {
                    term *= (trials - i + 1) * probability / (double)(i * failure);
                    ++i;
                    double sum = total + term;
                    if (!(sum > total))
                        break;
                    total = sum;
                }
                // The pre-decrement in the condition visits mode-1 down to successes+1, adding
                // each term only to the total.
                term = 1.0;
                i = mode;
                bool converged = false;
                while (--i > successes)
                {
                    term *= (i + 1) * failure / (double)((trials - i) * probability);
                    double sum = total + term;
                    if (!(sum > total))
                    {
                        converged = true;
                        break;
                    }
                    total = sum;
                }
                // After convergence the term keeps shrinking toward successes without being
                // summed. Falling below the threshold means the probability at successes is
                // negligible, and the tiny term is returned.
                if (converged)
                {
                    while (i > successes)
                    {
                        term *= (i + 1) * failure / (double)((trials - i) * probability);
                        if (!(term >= 2.2250738585072014E-308))
                            return term;
                        --i;
                    }
                }
                // When successes < mode, one more ratio gives the term at successes.
                if (i == successes)
                {
                    term *= (i + 1) * failure / (double)((trials - i) * probability);
                    target = term;
                    total += term;
                    --i;
                }
                // Terms below successes complete the normalising total.
                while (i >= 0)
                {
                    term *= (i + 1) * failure / (double)((trials - i) * probability);
                    --i;
                    double sum = total + term;
                    if (!(sum > total))
                        break;
                    total = sum;
                }
                return target / total;
            }
            return term;
        }
        return double.NaN;
    }

    /// <summary>
    /// Returns the smallest k in [0, trials] with BinomialCdf(k) ≥ alpha. It returns NaN for
    /// invalid arguments or when any CDF value falls outside [0,1], including NaN, because both
    /// comparisons then fail.
    /// </summary>
    internal static double BinomialQuantile(int trials, double probability, double alpha)
    {
        if (trials > 0 && probability >= 0.0 && probability <= 1.0 && (alpha > 0.0 && alpha < 1.0))
        {
            // The starting guess is n·p + z·√(n·p·q), floored and clamped to [0, trials], so
            // usually only a few CDF evaluations follow.
            int guess = (int)Math.Floor(trials * probability + NormalMath.InverseStandardNormalCdf(alpha) * Math.Sqrt(trials * probability * (1.0 - probability)));
            if (guess < 0)
                guess = 0;
            else if (guess > (double)trials)
                guess = trials;
            double cumulative = DiscreteDistributions.BinomialCdf(guess, trials, probability);
            if (cumulative >= 0.0 && cumulative <= 1.0)
            {
                // Below alpha, step up until the CDF reaches alpha. trials is the upper bound and
                // is returned if the loop reaches it.
                if (cumulative < alpha)
                {
                    while (guess != trials)
                    {
                        cumulative = DiscreteDistributions.BinomialCdf(++guess, trials, probability);
                        if (!(cumulative >= 0.0) || !(cumulative <= 1.0))
                            return double.NaN;
                        else if (cumulative >= alpha)
                            break;
                    }
                    return guess;
                }
                // At or above alpha, step down while the previous index still meets alpha. With
                // trials 10, p 0.5, alpha 0.5 and a zero normal term, guess 5 has CDF 638/1024 ≥
                // 0.5 and CDF(4) = 386/1024 < 0.5, so 5 is returned.
                while (guess != 0)
                {
                    cumulative = DiscreteDistributions.BinomialCdf(guess - 1, trials, probability);
                    if (!(cumulative >= 0.0) || !(cumulative <= 1.0))
                        return double.NaN;
                    else if (cumulative >= alpha)
                        --guess;
                    else
                        break;
                }
                return guess == 0 ? 0.0 : guess;
            }
        }
        return double.NaN;
    }

    /// <summary>
    /// Returns C(K,x)·C(N-K,m-x)/C(N,m): the chance of sampleSuccesses successes when sampleSize
    /// items are drawn without replacement from populationSize items, populationSuccesses of them
    /// successes. More sample successes than the population holds gives 0.
    /// </summary>
    internal static double HypergeometricPmf(int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize)
    {
        if (sampleSuccesses > populationSuccesses)
            return 0.0;
        // Up to 1010, each folded chosen value in the three Combinations calls is at most 505,
        // within Combinations' product paths.
        if (populationSize <= 1010)
            return DiscreteDistributions.Combinations(populationSuccesses, sampleSuccesses) * DiscreteDistributions.Combinations(populationSize - populationSuccesses, sampleSize - sampleSuccesses) / DiscreteDistributions.Combinations(populationSize, sampleSize);
        // For larger populations the three coefficients are built together, factor by factor, so
        // no single coefficient has to be formed on its own.
        if (populationSize < int.MaxValue && populationSize >= 0)
        {
            int successTop = populationSuccesses;
            int successCount = sampleSuccesses;
            int failureTop = populationSize - populationSuccesses;
            int failureCount = sampleSize - sampleSuccesses;
            int populationTop = populationSize;
            int sampleCount = sampleSize;
            double result = 1.0;
            // If any count exceeds its top, the function returns NaN.
            if (successTop >= successCount && failureTop >= failureCount && populationTop >= sampleCount)
            {
                // Each count is folded to the smaller side, so 1990 of 2000 becomes 10.
                if (successTop < successCount * 2)
                    successCount = successTop - successCount;
                if (failureTop < failureCount * 2)
                    failureCount = failureTop - failureCount;
                if (populationTop < sampleCount * 2)
                    sampleCount = populationTop - sampleCount;
                // The first factor of each coefficient (top/1) is applied here. A count of 0 or 1
                // needs nothing more and is marked done with -1. The loop below starts at divisor
                // index 2 with the tops decremented.
                if (successCount > 0)
                    result *= successTop;
                if (successCount < 2)
                    successCount = -1;
                if (failureCount > 0)
                    result *= failureTop;
                if (failureCount < 2)
                    failureCount = -1;
                if (sampleCount > 0)
                    result /= populationTop;
                if (sampleCount < 2)
                    sampleCount = -1;
                --successTop;
                --failureTop;
                --populationTop;
                int successIndex = 2;
                int failureIndex = 2;
                int populationIndex = 2;
                // Each pass advances every unfinished coefficient by up to four factors. Switch
                // cases 0, 1 and 2 finish the last one to three factors, as Combinations does.
                while (successCount - successIndex >= 0 || failureCount - failureIndex >= 0 || sampleCount - populationIndex >= 0)
                {
                    // Numerator steps wait while the result is at or above 1E+200, so the
                    // denominator step in the same pass can bring it back down first.
                    if (result < 1E+200 && successCount - successIndex >= 0)
                    {
                        switch (successCount - successIndex)
                        {
                            case 0:
                                result *= successTop / (double)successIndex;
                                successCount = -1;
                                break;
                            case 1:
                                result *= successTop * (double)(successTop - 1) / (successIndex * (double)(successIndex + 1));
                                successCount = -1;
                                break;
                            case 2:
                                result *= successTop * (double)(successTop - 1) * (successTop - 2) / (successIndex * (double)(successIndex + 1) * (successIndex + 2));
                                successCount = -1;
                                break;
                            default:
                                result *= successTop * (double)(successTop - 1) * (successTop - 2) * (successTop - 3) / (successIndex * (double)(successIndex + 1) * (successIndex + 2) * (successIndex + 3));
                                successIndex += 4;
                                successTop -= 4;
                                break;
                        }
                    }
                    if (result < 1E+200 && failureCount - failureIndex >= 0)
                    {
                        switch (failureCount - failureIndex)
                        {
                            case 0:
                                result *= failureTop / (double)failureIndex;
                                failureCount = -1;
                                break;
                            case 1:
                                result *= failureTop * (double)(failureTop - 1) / (failureIndex * (double)(failureIndex + 1));
                                failureCount = -1;
                                break;
                            case 2:
                                result *= failureTop * (double)(failureTop - 1) * (failureTop - 2) / (failureIndex * (double)(failureIndex + 1) * (failureIndex + 2));
                                failureCount = -1;
                                break;
                            default:
                                result *= failureTop * (double)(failureTop - 1) * (failureTop - 2) * (failureTop - 3) / (failureIndex * (double)(failureIndex + 1) * (failureIndex + 2) * (failureIndex + 3));
                                failureIndex += 4;
                                failureTop -= 4;
                                break;
                        }
                    }
                    // Denominator factors are applied as index/top, dividing by C(populationSize,
                    // sampleSize) piece by piece. This step has no size check, so it runs whenever
                    // factors remain.
                    if (sampleCount - populationIndex >= 0)
                    {
                        switch (sampleCount - populationIndex)
                        {
                            case 0:
                                result *= populationIndex / (double)populationTop;
                                sampleCount = -1;
                                break;
                            case 1:
                                result *= populationIndex * (double)(populationIndex + 1) / (populationTop * (double)(populationTop - 1));
                                sampleCount = -1;
                                break;
                            case 2:
                                result *= populationIndex * (double)(populationIndex + 1) * (populationIndex + 2) / (populationTop * (double)(populationTop - 1) * (populationTop - 2));
                                sampleCount = -1;
                                break;
                            default:
                                result *= populationIndex * (double)(populationIndex + 1) * (populationIndex + 2) * (populationIndex + 3) / (populationTop * (double)(populationTop - 1) * (populationTop - 2) * (populationTop - 3));
                                populationIndex += 4;
                                populationTop -= 4;
                                break;
                        }
                    }
                }
                return result;
            }
        }
        return double.NaN;
    }

    /// <summary>
    /// Returns P(X ≤ sampleSuccesses). When sampleSuccesses reaches sampleSize or
    /// populationSuccesses, all mass lies at or below it and 1 is returned.
    /// </summary>
    internal static double HypergeometricCdf(int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize)
    {
        if (sampleSuccesses == 0)
            return DiscreteDistributions.HypergeometricPmf(sampleSuccesses, sampleSize, populationSuccesses, populationSize);
        if (sampleSuccesses < sampleSize && sampleSuccesses < populationSuccesses)
        {
            double probability = DiscreteDistributions.HypergeometricPmf(sampleSuccesses, sampleSize, populationSuccesses, populationSize);
            double term;
            // The support starts at max(0, m - N + K), and below it the previous term is zero.
            if (sampleSuccesses - 1 < Math.Max(0, sampleSize - populationSize + populationSuccesses))
            {
                term = 0.0;
            }
            else
            {
                term = DiscreteDistributions.PreviousHypergeometricTerm(probability, sampleSuccesses, sampleSize, populationSuccesses, populationSize);
            }

            // For 1, the result is just the terms at 1 and 0.
            if (sampleSuccesses == 1)
                return probability + term;
            // If the point probability underflowed, the log form decides which tail x lies in.
            // Rising from x-1 to x means x is left of the peak, so the lower tail is negligible
            // and the result is 0. Otherwise x lies far right of the peak and the CDF is taken as
            // 1.
            if (probability == 0.0)
            {
                double logCurrent = DiscreteDistributions.LogHypergeometricPmf(sampleSuccesses, sampleSize, populationSuccesses, populationSize);
                if (!(DiscreteDistributions.LogHypergeometricPmf(sampleSuccesses - 1, sampleSize, populationSuccesses, populationSize) < logCurrent))
                    return 1.0;
                return 0.0;
            }
            // Terms shrink going down, so the lower tail is summed directly until a term is zero
            // or at most 1e-16 of the sum.
            if (term < probability)
            {
                while (true)
                {
                    probability += term;
                    if (--sampleSuccesses <= 0)
                        break;
                    if (sampleSuccesses < Math.Max(0, sampleSize - populationSize + populationSuccesses))
                    {
                        term = 0.0;
                    }
                    else
                    {
                        term = DiscreteDistributions.PreviousHypergeometricTerm(term, sampleSuccesses, sampleSize, populationSuccesses, populationSize);
                    }

                    if (!(term > 0.0) || term <= 1E-16 * probability)
                        break;
                }
                return probability;
            }
            // Otherwise x is at or past the peak. The terms from x+1 through sampleSize are
            // summed, stopping once a term drops below 1e-17, and the complement is returned.
            double upperTerm = probability;
            double upperSum = 0.0;
            do
            {
                upperTerm = DiscreteDistributions.NextHypergeometricTerm(upperTerm, sampleSuccesses, sampleSize, populationSuccesses, populationSize);
                upperSum += upperTerm;
            }
            while (upperTerm >= 1E-17 && ++sampleSuccesses < sampleSize);
            return 1.0 - upperSum;
        }
        return 1.0;
    }

    /// <summary>
    /// Gives the term at sampleSuccesses+1 from the term at sampleSuccesses by multiplying by
    /// (m-x)(K-x)/((x+1)(N-m-K+x+1)).
    /// </summary>
    private static double NextHypergeometricTerm(double term, int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize)
    {
        return term * (sampleSize - sampleSuccesses) * (populationSuccesses - sampleSuccesses) / ((sampleSuccesses + 1) * (double)(populationSize - sampleSize - populationSuccesses + sampleSuccesses + 1));
    }

    /// <summary>
    /// Gives the term at sampleSuccesses-1 from the term at sampleSuccesses using
    /// x(N-m-K+x)/((m-x+1)(K-x+1)). When x is 0, a factor of 1 replaces x.
    /// </summary>
    private static double PreviousHypergeometricTerm(double term, int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize)
    {
        return term * (sampleSuccesses > 0 ? sampleSuccesses : 1.0) * (populationSize - sampleSize - populationSuccesses + sampleSuccesses) / ((sampleSize - sampleSuccesses + 1) * (double)(populationSuccesses - sampleSuccesses + 1));
    }

    /// <summary>
    /// Natural log of C(K,x)·C(N-K,m-x)/C(N,m), with each coefficient written as LogGamma(n+1) -
    /// LogGamma(k+1) - LogGamma(n-k+1). HypergeometricCdf uses it only when the direct probability
    /// has underflowed to zero.
    /// </summary>
    private static double LogHypergeometricPmf(int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize)
    {
        return GammaFunctions.LogGamma(populationSuccesses + 1) - GammaFunctions.LogGamma(sampleSuccesses + 1) - GammaFunctions.LogGamma(populationSuccesses - sampleSuccesses + 1) + GammaFunctions.LogGamma(populationSize - populationSuccesses + 1) - GammaFunctions.LogGamma(sampleSize - sampleSuccesses + 1) - GammaFunctions.LogGamma(populationSize - populationSuccesses - (sampleSize - sampleSuccesses) + 1) - GammaFunctions.LogGamma(populationSize + 1) + GammaFunctions.LogGamma(sampleSize + 1) + GammaFunctions.LogGamma(populationSize - sampleSize + 1);
    }
}
