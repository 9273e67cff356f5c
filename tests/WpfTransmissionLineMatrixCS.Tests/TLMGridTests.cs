/*
 * Checks the TLM grid by stepping small grids and reading the pressure array it exposes. Helpers
 * run steps, sum squared pressures and rebuild the private time step. Each test sets sources,
 * walls or flags, runs, then compares exact decimal pressures or their sums. Point X is the row
 * and Y the column.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Xunit;

public class TLMGridTests
{
    private static void Run(TLMGrid grid, int steps)
    {
        for (int n = 0; n < steps; n++) grid.CalculateNextTimeStep();
    }

    private static decimal Energy(TLMGrid grid)
    {
        decimal sum = 0;
        foreach (decimal p in grid.GetCurrentPressure) sum += p * p;
        return sum;
    }

    /// <summary>
    /// RealLength / Dimensions gives back the 1-unit cell, so this mirrors the private step, 1 /
    /// (343 · √2) ≈ 0.00206 s.
    /// </summary>
    private static double DeltaTime(TLMGrid grid)
    {
        return grid.RealLength / grid.Dimensions / (343 * Math.Sqrt(2));
    }

    [Fact]
    public void FrequenciesShownOnLoadFollowTheTimeStep()
    {
        TLMGrid grid = new TLMGrid(100);
        double deltaLength = grid.RealLength / 100;

        // The cut-off is 343 · √2 / 4 ≈ 121 Hz and the recommended maximum 34.3 Hz, above the
        // default 20 Hz.
        Assert.Equal(1 / (4 * DeltaTime(grid)), grid.CutOffFrequency, 6);
        Assert.Equal(343 / (10 * deltaLength), grid.RecomendedMAximumFrequency, 6);
        Assert.True(grid.SourceFrequency < grid.RecomendedMAximumFrequency);
        Assert.True(8 < grid.RecomendedMAximumFrequency);
    }

    [Fact]
    public void PointSourceDrivesItsNodeAndReachesKCellsAwayAfterKSteps()
    {
        TLMGrid grid = new TLMGrid(21);
        grid.SetSources(new Point(10, 10));

        // The drive is sin(0) = 0 on the first step, so the pulse leaves on the second and moves a
        // cell a step; five cells away it first shows on the seventh call.
        Run(grid, 6);
        Assert.Equal(0m, grid.GetCurrentPressure[10, 15]);
        // A driven node's ports are overwritten with half the drive, so its pressure is exactly
        // the drive of the last call, taken at time step 5.
        double expected = (double)grid.Amplitude * Math.Sin(2 * Math.PI * grid.SourceFrequency * 5 * DeltaTime(grid));
        Assert.Equal(expected, (double)grid.GetCurrentPressure[10, 10], 9);

        Run(grid, 1);
        Assert.NotEqual(0m, grid.GetCurrentPressure[10, 15]);
        Assert.Equal(7, grid.CurrentTimeStep);
    }

    [Fact]
    public void LineSourceDrivesEveryNodeOfTheBresenhamLine()
    {
        TLMGrid grid = new TLMGrid(20);
        List<Point> line = BresenhamsLineAlgorithm.GetBresenhamLine(new Point(2, 3), new Point(12, 8));
        grid.SetSources(line);

        // Every line node is overwritten with the same drive, so all equal the first whatever
        // their neighbours send.
        Run(grid, 4);
        decimal driven = grid.GetCurrentPressure[2, 3];
        Assert.NotEqual(0m, driven);
        foreach (Point P in line) Assert.Equal(driven, grid.GetCurrentPressure[(int)P.X, (int)P.Y]);
    }

    private static decimal FarSideOfWall(decimal reflectionFactor, bool transmission, bool noSpecialScattering)
    {
        TLMGrid grid = new TLMGrid(20);
        // The wall fills row 10, and only rows 11 to 19 are summed, so the wall's own pressure is
        // left out.
        grid.SetWalls(BresenhamsLineAlgorithm.GetBresenhamLine(new Point(10, 0), new Point(10, 19)), reflectionFactor);
        grid.SetReflectionaAndTrasmissionCoefficients(transmission);
        grid.NoSpecialScattering = noSpecialScattering;
        grid.SetSources(new Point(5, 10));
        Run(grid, 60);

        decimal sum = 0;
        for (int i = 11; i < 20; i++)
            for (int j = 0; j < 20; j++) sum += Math.Abs(grid.GetCurrentPressure[i, j]);
        return sum;
    }

    [Fact]
    public void WallBlocksUnlessReflectionAndTransmissionIsOn()
    {
        // Pulses pass a wall only with transmission set and NoSpecialScattering false; the first
        // three cases give a passed factor of 0.
        Assert.Equal(0m, FarSideOfWall(1, false, true));
        Assert.Equal(0m, FarSideOfWall(0.5m, false, false));
        Assert.Equal(0m, FarSideOfWall(0.5m, true, true));
        Assert.True(FarSideOfWall(0.5m, true, false) > 0);
    }

    private static decimal EnergyAfterDrop(decimal attenuation, bool noSpecialScattering)
    {
        TLMGrid grid = new TLMGrid(20);
        grid.SetAttenuationCoefficient(attenuation);
        grid.NoSpecialScattering = noSpecialScattering;
        grid.SetDeltaSources(new Point(10, 10));
        Run(grid, 40);
        return Energy(grid);
    }

    [Fact]
    public void AttenuationActsOnlyWithSpecialScattering()
    {
        decimal free = EnergyAfterDrop(0, true);
        Assert.Equal(free, EnergyAfterDrop(0.05m, true));
        // With special scattering each scattered pulse is scaled by 0.95 a step, so after 40 steps
        // pressures are 0.95^39 ≈ 0.135 of the free run; without it the attenuation is ignored.
        Assert.True(EnergyAfterDrop(0.05m, false) < free / 2);
    }

    private static int StepOfArrival(bool differentSpeed, int row)
    {
        TLMGrid grid = new TLMGrid(40);
        grid.SetDifferentSpeed(differentSpeed);
        // Rows from Dimensions / 2 = 20 down use the stub admittance, so row 30 lies in the slow
        // half and row 10 above it.
        grid.SetDeltaSources(new Point(20, 20));
        while (Math.Abs(grid.GetCurrentPressure[row, 20]) < 0.02m) grid.CalculateNextTimeStep();
        return grid.CurrentTimeStep;
    }

    [Fact]
    public void DifferentSpeedSlowsTheLowerHalfOnly()
    {
        Assert.True(StepOfArrival(true, 30) > StepOfArrival(false, 30) + 3);
        Assert.Equal(StepOfArrival(false, 10), StepOfArrival(true, 10));
    }

    [Fact]
    public void RainDropIsAOneTimeImpulse()
    {
        TLMGrid grid = new TLMGrid(20);
        grid.SetDeltaSources(new Point(10, 10));

        Run(grid, 1);
        // The drop puts A / 2 on all five ports, so p = 2 · 4 · (A / 2) / 4 = A at the node and
        // nothing elsewhere.
        Assert.Equal(grid.Amplitude, grid.GetCurrentPressure[10, 10]);
        Assert.Equal(0m, grid.GetCurrentPressure[10, 11]);

        // The drop is no source, so the node now gets only its neighbours' zero pulses while each
        // neighbour gets A / 2, giving A / 4.
        Run(grid, 1);
        Assert.Equal(0m, grid.GetCurrentPressure[10, 10]);
        Assert.NotEqual(0m, grid.GetCurrentPressure[10, 11]);
    }

    [Fact]
    public void GaussianDropIsAOneTimeBumpOverSeveralNodes()
    {
        TLMGrid grid = new TLMGrid(20);
        grid.SetGaussianSources(new Point(10, 10));

        Run(grid, 1);
        decimal[,] pressure = grid.GetCurrentPressure;
        // Offsets within radius 3 get A · e^(−r²/2): the centre A, one cell ≈ 0.61 A, two ≈ 0.14
        // A; four cells lies outside.
        Assert.Equal(grid.Amplitude, pressure[10, 10]);
        Assert.True(pressure[12, 10] > 0 && pressure[12, 10] < pressure[11, 10]);
        Assert.Equal(0m, pressure[14, 10]);

        Run(grid, 1);
        Assert.True(grid.GetCurrentPressure[10, 10] < grid.Amplitude);
    }

    [Fact]
    public void GaussianFilterSmoothsTheShownPressureOnly()
    {
        TLMGrid grid = new TLMGrid(20);
        grid.SetDeltaSources(new Point(10, 10));
        Run(grid, 1);

        grid.GaussianFilter = true;
        decimal[,] smoothed = grid.GetCurrentPressure;
        // The 3 × 3 weights sum to 16, giving A · 4/16 at the centre and A/16 on the diagonal; the
        // stored array stays as it was.
        Assert.True(smoothed[10, 10] < grid.Amplitude);
        Assert.True(smoothed[11, 11] > 0);

        grid.GaussianFilter = false;
        Assert.Equal(grid.Amplitude, grid.GetCurrentPressure[10, 10]);
    }

    [Fact]
    public void RestartKeepsSourcesAndWallsAndClearAllDropsThem()
    {
        TLMGrid grid = new TLMGrid(20);
        grid.SetWalls(BresenhamsLineAlgorithm.GetBresenhamLine(new Point(10, 0), new Point(10, 19)), 1);
        grid.SetSources(new Point(5, 10));
        Run(grid, 5);

        // Restart zeroes pulses and time but keeps the source and the fully reflecting wall, so
        // row 15 behind it stays silent.
        grid.Restart();
        Assert.Equal(0, grid.CurrentTimeStep);
        Assert.Equal(0m, Energy(grid));
        Run(grid, 30);
        Assert.NotEqual(0m, grid.GetCurrentPressure[5, 10]);
        Assert.Equal(0m, grid.GetCurrentPressure[15, 10]);

        grid.ClearAll();
        Assert.Equal(0, grid.CurrentTimeStep);
        Run(grid, 30);
        Assert.Equal(0m, Energy(grid));

        // ClearAll dropped the wall too, so a drop in row 5 now reaches row 15 within 30 steps.
        grid.SetDeltaSources(new Point(5, 10));
        Run(grid, 30);
        Assert.NotEqual(0m, grid.GetCurrentPressure[15, 10]);
    }
}
