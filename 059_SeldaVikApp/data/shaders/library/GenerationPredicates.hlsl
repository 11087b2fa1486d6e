// Shader function library "GenerationPredicates" (AppNodeLister:
// flt.sg.tripredGenerationPredicates.GenerationEqual): plainest form, a triangle predicate true
// for the triangles of one generation.
export bool GenerationEqual(uint generation, uint wanted)
{
    return generation == wanted;
}
