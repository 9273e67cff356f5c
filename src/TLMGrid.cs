using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

/// <summary>
/// Transmission Line Matrix model of 2D waves on a square grid. Node [i, j] has four link ports
/// (0 up, 1 right, 2 down, 3 left, with i the bitmap row) and a fifth, open-ended stub port that
/// only the slow half uses. The state is kept in plain arrays; the WPF collections of the mesh
/// are built only when they are read.
/// </summary>
internal class TLMGrid
{
    private const double SpeedOfSound = 343;
    private const double DeltaLength = 1;
    // Stub admittance of the slow half: the wave speed there is sqrt(2 / (2 + Y/2)) of the normal
    // one, so 12 halves it.
    private const decimal SlowStubAdmittance = 12;
    // Height of a node whose pressure equals Amplitude, on the unit square of the mesh.
    private const double HeightScale = 0.1;

    private static readonly int[] RowStep = { -1, 0, 1, 0 };
    private static readonly int[] ColumnStep = { 0, 1, 0, -1 };

    private decimal[,,] Incident;
    private decimal[,] Pressure;
    private double[,] Heights;
    private bool[,] IsWall;
    private decimal[,] WallReflectionFactor;
    private List<Point> Sources = new List<Point>();
    private bool Transmission = false;
    private bool DifferentSpeed = false;
    private decimal AttenuationCoefficient = 0;

    public int Dimensions { get; private set; }
    public int CurrentTimeStep { get; private set; }
    public double SourceFrequency { get; set; } = 20;
    public decimal Amplitude { get; set; } = 1;
    public bool NoSpecialScattering { get; set; } = true;
    public bool GaussianFilter { get; set; } = false;

    public TLMGrid(int dimensions)
    {
        Dimensions = dimensions;
        ClearAll();
    }

    private double DeltaTime
    {
        get { return DeltaLength / (SpeedOfSound * Math.Sqrt(2)); }
    }

    public double RealLength
    {
        get { return Dimensions * DeltaLength; }
    }

    public double CutOffFrequency
    {
        get { return 1 / (4 * DeltaTime); }
    }

    // Ten cells a wavelength.
    public double RecomendedMAximumFrequency
    {
        get { return SpeedOfSound / (10 * DeltaLength); }
    }

    public decimal[,] GetCurrentPressure
    {
        get
        {
            if (!GaussianFilter) return Pressure;

            // 3 x 3 binomial kernel; at the rim it is normalised over the nodes that exist.
            decimal[,] smoothed = new decimal[Dimensions, Dimensions];
            for (int i = 0; i < Dimensions; i++)
            {
                for (int j = 0; j < Dimensions; j++)
                {
                    decimal sum = 0;
                    decimal weights = 0;
                    for (int di = -1; di <= 1; di++)
                    {
                        for (int dj = -1; dj <= 1; dj++)
                        {
                            if (!IsInside(i + di, j + dj)) continue;
                            decimal weight = (2 - Math.Abs(di)) * (2 - Math.Abs(dj));
                            sum += weight * Pressure[i + di, j + dj];
                            weights += weight;
                        }
                    }
                    smoothed[i, j] = sum / weights;
                }
            }
            return smoothed;
        }
    }

    /// <summary>
    /// One vertex a node over the unit square: x follows the column, y falls with the row so that
    /// row 0 lies at the back as at the top of the 2D view, and z is the height.
    /// </summary>
    public Point3DCollection Points
    {
        get
        {
            Point3DCollection points = new Point3DCollection(Dimensions * Dimensions);
            double step = 1.0 / (Dimensions - 1);
            for (int i = 0; i < Dimensions; i++)
            {
                for (int j = 0; j < Dimensions; j++)
                {
                    points.Add(new Point3D(j * step, 1 - i * step, Heights[i, j]));
                }
            }
            return points;
        }
    }

    /// <summary>
    /// Two triangles a cell, counter-clockwise seen from above so that the lit side faces up.
    /// </summary>
    public Int32Collection TriangleIndices
    {
        get
        {
            Int32Collection indices = new Int32Collection();
            for (int i = 0; i < Dimensions - 1; i++)
            {
                for (int j = 0; j < Dimensions - 1; j++)
                {
                    int topLeft = i * Dimensions + j;
                    int bottomLeft = topLeft + Dimensions;
                    indices.Add(topLeft);
                    indices.Add(bottomLeft);
                    indices.Add(bottomLeft + 1);
                    indices.Add(topLeft);
                    indices.Add(bottomLeft + 1);
                    indices.Add(topLeft + 1);
                }
            }
            return indices;
        }
    }

    public void UpdateValues()
    {
        decimal[,] pressure = GetCurrentPressure;
        for (int i = 0; i < Dimensions; i++)
        {
            for (int j = 0; j < Dimensions; j++)
            {
                Heights[i, j] = (double)(pressure[i, j] / Amplitude) * HeightScale;
            }
        }
    }

    public void CalculateNextTimeStep()
    {
        double time = CurrentTimeStep * DeltaTime;
        decimal drive = Amplitude * (decimal)Math.Sin(2 * Math.PI * SourceFrequency * time);
        foreach (Point P in Sources)
        {
            // Half the value on every port, stub included, makes the node's pressure the value.
            for (int k = 0; k < 5; k++)
            {
                Incident[(int)P.X, (int)P.Y, k] = drive / 2;
            }
        }

        bool special = !NoSpecialScattering;
        decimal kept = special ? 1 - AttenuationCoefficient : 1;
        decimal[,,] scattered = new decimal[Dimensions, Dimensions, 4];

        for (int i = 0; i < Dimensions; i++)
        {
            for (int j = 0; j < Dimensions; j++)
            {
                decimal sum = Incident[i, j, 0] + Incident[i, j, 1] + Incident[i, j, 2] + Incident[i, j, 3];

                if (IsWall[i, j])
                {
                    // A wall sends each pulse back by its factor and, with transmission, passes
                    // the rest on to the far side.
                    decimal reflected = WallReflectionFactor[i, j];
                    decimal passed = special && Transmission ? 1 - reflected : 0;
                    for (int k = 0; k < 4; k++)
                    {
                        scattered[i, j, k] = (reflected * Incident[i, j, k] + passed * Incident[i, j, (k + 2) % 4]) * kept;
                    }
                    Pressure[i, j] = sum / 2;
                    continue;
                }

                decimal admittance = DifferentSpeed && i >= Dimensions / 2 ? SlowStubAdmittance : 0;
                decimal p = 2 * (sum + admittance * Incident[i, j, 4]) / (4 + admittance);
                for (int k = 0; k < 4; k++)
                {
                    scattered[i, j, k] = (p - Incident[i, j, k]) * kept;
                }
                // The open-ended stub sends its scattered pulse straight back.
                Incident[i, j, 4] = admittance == 0 ? 0 : p - Incident[i, j, 4];
                Pressure[i, j] = p;
            }
        }

        for (int i = 0; i < Dimensions; i++)
        {
            for (int j = 0; j < Dimensions; j++)
            {
                for (int k = 0; k < 4; k++)
                {
                    int ni = i + RowStep[k];
                    int nj = j + ColumnStep[k];
                    if (IsInside(ni, nj))
                    {
                        Incident[ni, nj, (k + 2) % 4] = scattered[i, j, k];
                    }
                    else
                    {
                        // The rim of the rectangle reflects.
                        Incident[i, j, k] = scattered[i, j, k];
                    }
                }
            }
        }

        CurrentTimeStep++;
    }

    public void Restart()
    {
        CurrentTimeStep = 0;
        Incident = new decimal[Dimensions, Dimensions, 5];
        Pressure = new decimal[Dimensions, Dimensions];
        Heights = new double[Dimensions, Dimensions];
    }

    public void ClearAll()
    {
        Restart();
        Sources.Clear();
        IsWall = new bool[Dimensions, Dimensions];
        WallReflectionFactor = new decimal[Dimensions, Dimensions];
    }

    public void SetSources(Point P)
    {
        Sources.Add(P);
    }

    public void SetSources(List<Point> line)
    {
        Sources.AddRange(line);
    }

    public void SetDeltaSources(Point P)
    {
        AddPressure((int)P.X, (int)P.Y, Amplitude);
    }

    public void SetGaussianSources(Point P)
    {
        const int Radius = 3;
        for (int di = -Radius; di <= Radius; di++)
        {
            for (int dj = -Radius; dj <= Radius; dj++)
            {
                if (di * di + dj * dj > Radius * Radius) continue;
                decimal bump = Amplitude * (decimal)Math.Exp(-(di * di + dj * dj) / 2.0);
                AddPressure((int)P.X + di, (int)P.Y + dj, bump);
            }
        }
    }

    public void SetWalls(List<Point> wall, decimal reflectionFactor)
    {
        foreach (Point P in wall)
        {
            IsWall[(int)P.X, (int)P.Y] = true;
            WallReflectionFactor[(int)P.X, (int)P.Y] = reflectionFactor;
        }
    }

    public void SetReflectionaAndTrasmissionCoefficients(bool transmission)
    {
        Transmission = transmission;
    }

    public void SetAttenuationCoefficient(decimal attenuation)
    {
        AttenuationCoefficient = attenuation;
    }

    public void SetDifferentSpeed(bool differentSpeed)
    {
        DifferentSpeed = differentSpeed;
    }

    /// <summary>
    /// Adds a one-time pressure at a node for the next step; nodes off the grid are skipped.
    /// </summary>
    private void AddPressure(int i, int j, decimal value)
    {
        if (!IsInside(i, j)) return;
        for (int k = 0; k < 5; k++)
        {
            Incident[i, j, k] += value / 2;
        }
    }

    private bool IsInside(int i, int j)
    {
        return i >= 0 && j >= 0 && i < Dimensions && j < Dimensions;
    }
}
