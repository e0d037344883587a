namespace ElleRel
{
    /// <summary>
    /// Bit flags of a native transform record's matrix_type: handedness and storage order of its
    /// 16 floats. A flag left out means the other choice (right-handed, row-major).
    /// </summary>
    internal static class MatrixType
    {
        /// <summary>Left-handed coordinates, as Unity uses.</summary>
        internal const int MATRIX_LHS = 1;
        /// <summary>Column-major storage, as Unity's Matrix4x4 indexer uses.</summary>
        internal const int MATRIX_COLMAJ = 2;
    }
}
