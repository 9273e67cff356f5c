using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

internal static class BresenhamsLineAlgorithm
{
    public static List<Point> GetBresenhamLine(Point P1, Point P2)
    {
#region "Declares variables that our function will need"
        int DeltaX = 0;             //Integer "distance" along x axis between P1 and P2
        int DeltaY = 0;             //Integer "distance" along y axis between P1 and P2
        DeltaX = Math.Abs(Convert.ToInt32(P1.X) - Convert.ToInt32(P2.X));
        DeltaY = Math.Abs(Convert.ToInt32(P1.Y) - Convert.ToInt32(P2.Y));

        double mx = 0;      //multiple x by this to 'increment' along x axis
        double my = 0;      //multiple y by this to 'increment' along y axis
        if (P1.X > P2.X) {
            mx = -1;
        } else {
            mx = 1;
        }
        if (P1.Y > P2.Y) {
            my = -1;
        } else {
            my = 1;
        }

        List<Point> coordList = new List<Point>(); //This is a list of coordinates to return from this function


#endregion

        // Equal deltas take the Y branch. Either loop returns both endpoints, which is the larger
        // delta plus one points.
        if (DeltaX > DeltaY)
        {
            //The X axis is the major axis
            for (int n = 0; n <= DeltaX; n++)
            {
#region "calculate the next coordinates and add them to the list"
                //calculate this time's coordinates
                int xVal = 0;
                int yVal = 0;
                // The cast truncates P1.X, while the deltas were rounded.
                xVal = (int)P1.X + (int)(mx * n);
                // DeltaX is at least 1 in this branch, so the division is defined. Convert.ToInt32
                // rounds halves to even: from (0,0) to (4,2) the y values 0, 0.5, 1, 1.5, 2 become
                // 0, 0, 1, 2, 2.
                yVal = Convert.ToInt32(P1.Y + (double)DeltaY / DeltaX * my * n);

                //add coordinate to list
                coordList.Add(new Point(xVal,yVal));
#endregion
            }
        } else {
            //The Y axis is the major axis
            for (int n = 0; n <= DeltaY; n++) {
#region "calculate the next coordinates and add them to the list"
                //calculate this time's coordinates
                int xVal = 0;
                int yVal = 0;
                // DeltaY is zero here only when both deltas are zero, so the guard avoids dividing
                // by zero and the single point returned is P1.
                xVal = Convert.ToInt32(P1.X + (DeltaY == 0 ? 0 : (double)DeltaX / DeltaY) * mx * n);
                yVal = Convert.ToInt32(P1.Y + my * n);

                //add coordinate to list
                coordList.Add(new Point(xVal, yVal));
#endregion
            }
        }
        return coordList;
    }
}
