// Stand-in for the old non-generic MathNet.Numerics.LinearAlgebra.Matrix, which NuGet no longer serves.
// It holds only the members BraneVio calls and hands the work to the served Matrix<double>.
using MathNet.Numerics.LinearAlgebra.Double;

namespace MathNet.Numerics.LinearAlgebra
{
    public class Matrix
    {
        private readonly Matrix<double> m;

        public Matrix(double[,] values) { m = DenseMatrix.OfArray(values); }
        private Matrix(Matrix<double> m) { this.m = m; }

        public static Matrix Identity(int rows, int columns) { return new Matrix(DenseMatrix.CreateDiagonal(rows, columns, 1.0)); }
        public Matrix Inverse() { return new Matrix(m.Inverse()); }
        public double Determinant() { return m.Determinant(); }
    }
}
