/*
 * Holds a list of min-max pairs and a list of range values, storing the caller's lists themselves,
 * plus an int.
 */
using System;
using System.Collections.Generic;
using ValraNix;

public class DataRangeGrouping
{
    public int data;
    public List<int[]> MinMax;
    public List<int> Range;

    public DataRangeGrouping(List<int[]> minMax, List<int> range)
    {
        MinMax = minMax;
        Range = range;
    }

}
