namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>
    /// How SafePath searches. Normal weighs each bend so the route keeps few elbows; Fast does not and lets
    /// the heuristic lead, so it expands fewer cells. The others search like Normal.
    /// </summary>
    public enum SearchType
    {
        Normal,
        Fast,
        Manager,
        NotManager,
        BeginPathHaveAvoidpoint,
        AvoidpointToBeginPath,
        Telescope,
        SharpLine,
        NotAllowClose,        direct,
        BestFrist,
        searchRoom,
        ASTAR,
        SearchLine,
        Vertical,
        Esdfs,
        JPS,
        Square,
        Rectangular,
        Direct_Route,
        DFS,
        Astar,
        Width,
        Walk,
        Plumbing,
        Comprehensive
    }
}

