using System;

namespace FunctionOptimization {
    public enum SimplexStates {
        Start, InitVertices, MainSimplex, RateVertices, RateBestVertice, Complete
    }
    /// <summary>
    /// Simplex search driven one measurement at a time. It maximizes, so the highest response is
    /// the best vertex. Call SetupSimplex, then repeat GetNextPositionToMeasure, measuring and
    /// NextSimplexStep until it returns Complete.
    /// </summary>
    public class SimplexOptimization {
        private SimplexStates m_SimplexState;
        private float m_StepSize = 1f;
        private float m_MeasureResult;
        private float m_CriticalValue;
        private uint m_NumberOfDimensions;
        private uint m_RepeatCount;
        private float m_OldResult;
        private uint m_ChangeVector;
        private uint m_CurrentVertexIndex;
        private uint m_Mode;
        private uint m_Best1;
        private uint m_Worst1;
        private uint m_Worst2;
        private uint m_XMoveIndex;
        private float m_Sum;
        private float[] m_CurrentPoint;
        private float[] m_StartValues;
        private float[] m_Responses;
        private float[] m_NextPointOffsets;
        private float[] m_ActualPointOffsets;
        private float[] m_Mean;
        private float[] m_WorstVector;
        private float[,] m_Vertex;
        private float m_TwoPi = 6.283185f;

        public SimplexOptimization() { }

        public float[] GetNextPositionToMeasure() {
            float[] returnValue = new float[m_NumberOfDimensions];

            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                returnValue[i] = m_CurrentPoint[i] + m_NextPointOffsets[i];
            }

            return returnValue;
        }

        /// <summary>
        /// XEndMove keeps these actual coordinates wherever they differ from the requested offset;
        /// they stay until the next call.
        /// </summary>
        public void SetActualPositionMeasured(float[] ActualPosition) {
            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                m_ActualPointOffsets[i] = ActualPosition[i] - m_CurrentPoint[i];
            }
        }

        public SimplexStates SetupSimplex(uint NumberOfDimensions, float[] InitialPoint,
            float CriticalValue, float StepSize, uint RepeatCount) {

            m_CurrentPoint = new float[NumberOfDimensions];

            for (uint i = 0; i < NumberOfDimensions; i++) {
                m_CurrentPoint[i] = InitialPoint[i];
            }

            m_CriticalValue = CriticalValue;
            m_MeasureResult = 0.005f;
            m_NumberOfDimensions = NumberOfDimensions;
            m_RepeatCount = RepeatCount;
            m_StepSize = StepSize;
            m_SimplexState = SimplexStates.Start;

            return NextSimplexStep(1);
        }
        /// <summary>
        /// Once Complete, no case matches and the state stays Complete.
        /// </summary>
        public SimplexStates NextSimplexStep(float MeasureResult) {
            m_MeasureResult = MeasureResult;

            switch(m_SimplexState) {
                case SimplexStates.Start:
                    m_StartValues = new float[m_NumberOfDimensions];
                    for (uint i = 0; i < m_NumberOfDimensions; i++) {
                        m_StartValues[i] =m_CurrentPoint[i];
                    }
                    // 0 minus 1 wraps to uint.MaxValue, which matches no vertex, so the first
                    // FindWorst replaces the lowest response.
                    m_ChangeVector = 0;
                    m_ChangeVector--;
                    StartSimplex();
                    break;
                case SimplexStates.InitVertices:
                    InitVertices();
                    break;
                case SimplexStates.RateVertices:
                    RateVertices();
                    break;
                case SimplexStates.MainSimplex:
                    MainSimplex();
                    break;
                case SimplexStates.RateBestVertice:
                    // The expansion scored below the reflection kept in m_OldResult, so the
                    // reflection is rebuilt and measured again; otherwise the expanded vertex
                    // stays.
                    if (m_MeasureResult < m_OldResult) {
                        XEndMove();
                        Reflect(1);
                        XStartMove(m_ChangeVector);
                        m_SimplexState = SimplexStates.MainSimplex;
                    }
                    else {
                        MainSimplex();
                    }
                    break;
            }
            return m_SimplexState;
        }
        private void MainSimplex() {
            // angeforderte Messung ist ausgewertet.
            XEndMove();
            m_Responses[m_ChangeVector] = m_MeasureResult;
            m_Mode = m_ChangeVector + 1;
            FindWorst();

            // Best and worst are close in every coordinate, so restart around the best vertex with
            // the step quartered and negated, e.g. 1, then -0.25, then 0.0625.
            if (!SmplxSize()) {
                Vectors();
                Reflect(1);
                XStartMove(m_ChangeVector);
                m_SimplexState = SimplexStates.RateVertices;
            }
            else {
                XStartMove(m_Best1);
                // The count is unsigned, so <= 0 means exactly 0; a starting count of 0 wraps to
                // uint.MaxValue here.
                m_RepeatCount--;
                if (m_RepeatCount <= 0) {
                    m_SimplexState = SimplexStates.Complete;
                    return;
                }
                m_ChangeVector = 0;
                m_ChangeVector--;
                m_CriticalValue = 0.5f;
                m_StepSize = -m_StepSize / 4;
                for (uint i = 0; i < m_NumberOfDimensions; i++) {
                    m_StartValues[i] = m_Vertex[i, m_Best1];
                }
                StartSimplex();
            }
        }
        private void StartSimplex() {
            m_Responses = new float[m_NumberOfDimensions + 1];
            m_NextPointOffsets = new float[m_NumberOfDimensions];
            m_ActualPointOffsets = new float[m_NumberOfDimensions];
            m_Mean = new float[m_NumberOfDimensions];
            m_WorstVector = new float[m_NumberOfDimensions];
            // Indexed [coordinate, vertex]; only n coordinate rows are used.
            m_Vertex = new float[(m_NumberOfDimensions + 1), (m_NumberOfDimensions + 1)];
            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                m_Responses[i] = 0f;
            }
            //Kreisförmige Startlösung für 2 Koordinaten:

            if (m_NumberOfDimensions == 2) {
                // Richtungswinkel des Hauptvektors zum ersten Eckpunkt in Radian
                float arc = m_TwoPi / (m_NumberOfDimensions + 1);

                // Richtungswinkel des Startvektors vom Start- zum Mittelpunkt in Radian
                float startArc = m_TwoPi * 0.75f;
                // Vertices lie on a circle of radius 0.7 * StepSize, 120 degrees apart from 270
                // degrees; start (0,0) with step 1 gives (0,-0.7), (0.61,0.35), (-0.61,0.35).
                for (uint i = 0; i <= m_NumberOfDimensions; i++) {
                    m_Vertex[0, i] = m_StartValues[0] + m_StepSize * 0.7f * (float)Math.Cos(arc * i + startArc);
                    m_Vertex[1, i] = m_StartValues[1] + m_StepSize * 0.7f * (float)Math.Sin(arc * i + startArc);
                }
                m_CurrentPoint[0] = m_Vertex[0, 0];
                m_CurrentPoint[1] = m_Vertex[1, 0];
            }
            else {
                for (uint i = 0; i < m_NumberOfDimensions; i++) {
                    m_Vertex[i, 0] = m_StartValues[i];
                }

                uint k = 0;
                // Vertex i is the start moved by StepSize along coordinate i-1 (k = i-1); n = 3,
                // start 0, step 1 gives (1,0,0), (0,1,0), (0,0,1).
                for (uint i = 1; i <= m_NumberOfDimensions; i++) {
                    for (uint j = 0; j < m_NumberOfDimensions; j++) {
                        m_Vertex[j, i] = m_Vertex[j, 0];
                        if (k == j) {
                            m_Vertex[j, i] = m_Vertex[j, i] + m_StepSize;
                        }
                    }
                    k++;
                }
            }

            m_CurrentVertexIndex = 0;
            XStartMove(m_CurrentVertexIndex);
            m_SimplexState = SimplexStates.InitVertices;
        }
        /// <summary>
        /// Measures vertices 0 to n, one per call, before the first reflection.
        /// </summary>
        private void InitVertices() {
            // angeforderte Messung ist ausgewertet.
            XEndMove();
            m_Responses[m_CurrentVertexIndex] = m_MeasureResult;
            m_Mode = m_CurrentVertexIndex + 1;

            if (m_CurrentVertexIndex < m_NumberOfDimensions) {
                m_CurrentVertexIndex++;
                XStartMove(m_CurrentVertexIndex);
                return;
            }
            FindWorst();
            Vectors();
            Reflect(1);
            XStartMove(m_ChangeVector);
            m_SimplexState = SimplexStates.RateVertices;
        }
        private bool RateVertices() {
            bool returnValue = true;

            XEndMove();
            m_SimplexState = SimplexStates.MainSimplex;

            if (m_MeasureResult > m_Responses[m_Best1]) {
                // erste Reflexion ist ein neuer Optimalpunkt, auch reflektieren ist ein Optimalpunkt, expandieren zuschlagen.
                m_OldResult = m_MeasureResult;
                Reflect(2);
                XStartMove(m_ChangeVector);
                m_SimplexState = SimplexStates.RateBestVertice;
                return returnValue;
            }
            if (m_MeasureResult > m_Responses[m_Worst2]) {
                // erste Reflexion ist kein neuer Optimalpunkt, aber erste Reflexion ist besser als zweiter schlechtester.
                Reflect(1);
                XStartMove(m_ChangeVector);
                return returnValue;
            }
            if (m_MeasureResult > m_Responses[m_Worst1]) {
                // erste Reflexion ist schlechter als zweiter schlechtester, aber erste Reflexion ist besser als schlechtester.
                Reflect(0.5f);
                XStartMove(m_ChangeVector);
                return returnValue;
            }
            // Worse than every vertex, so contract to halfway between the centroid and the
            // replaced vertex.
            Reflect(-0.5f);
            XStartMove(m_ChangeVector);
            return returnValue;
        }
        /// <summary>
        /// Coordinates that landed away from the requested offset are written into the vertex,
        /// compared by exact float equality; the current point then becomes that vertex.
        /// </summary>
        private void XEndMove() {
            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                if (m_ActualPointOffsets[i] != m_NextPointOffsets[i]) {
                    m_Vertex[i, m_XMoveIndex] = m_CurrentPoint[i] + m_ActualPointOffsets[i];
                }
                m_CurrentPoint[i] = m_Vertex[i, m_XMoveIndex];
            }
        }
        private void XStartMove(uint XIndex) {
            m_XMoveIndex = XIndex;

            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                m_NextPointOffsets[i] = m_Vertex[i, XIndex] - m_CurrentPoint[i];
            }
        }
        /// <summary>
        /// Point = mean + factor * (mean - worst): mean 1, worst 0, factor 2 gives 3. Vectors must
        /// have set m_Mean and m_WorstVector first.
        /// </summary>
        private void Reflect(float ReflectFactor) {
            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                float d = ReflectFactor * (m_Mean[i] - m_WorstVector[i]);
                m_Vertex[i, m_ChangeVector] = m_Mean[i] + d;
            }
        }
        /// <summary>
        /// Lowest response is worst, highest is best; ties keep the lower index.
        /// </summary>
        private void FindWorst() {
            m_Worst1 = 0;

            uint i;
            float worst = m_Responses[0];

            for (i = 1; i <= m_NumberOfDimensions; i++) {
                if (m_Responses[i] < worst) {
                    m_Worst1 = i;
                    worst = m_Responses[i];
                }
            }

            if (m_Worst1 != 0) {
                m_Worst2 = 0;
            }
            else {
                m_Worst2 = 1;
            }

            worst = m_Responses[m_Worst2];

            for (i = 0; i <= m_NumberOfDimensions; i++) {
                if (i != m_Worst1) {
                    if (m_Responses[i] < worst) {
                        m_Worst2 = i;
                        worst = m_Responses[i];
                    }
                }
            }

            m_Best1 = 0;
            float best = m_Responses[0];

            for (i = 1; i <= m_NumberOfDimensions; i++) {
                if (m_Responses[i] > best) {
                    m_Best1 = i;
                    best = m_Responses[i];
                }
            }


            // If the vertex just replaced is still the worst, the second worst is replaced
            // instead, so one vertex is not reflected back and forth.
            if (m_ChangeVector == m_Worst1) {
                m_ChangeVector = m_Worst2;
            }
            else {
                m_ChangeVector = m_Worst1;
            }
        }
        /// <summary>
        /// Centroid of the n vertices other than m_ChangeVector: (0,0), (2,0), (0,2) leaving out
        /// the first gives (1,1).
        /// </summary>
        private void Vectors() {
            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                m_WorstVector[i] = m_Vertex[i, m_ChangeVector];
            }

            for (uint i = 0; i < m_NumberOfDimensions; i++) {
                m_Sum = 0;
                for (uint j = 0; j <= m_NumberOfDimensions; j++) {
                    if (j != m_ChangeVector) {
                        m_Sum += m_Vertex[i, j];
                    }
                }
                m_Sum /= m_NumberOfDimensions;
                m_Mean[i] = m_Sum;
            }
        }
        /// <summary>
        /// True when best and worst differ by at most m_CriticalValue in every coordinate; the +0.5
        /// terms cancel. Limit 0.5, best (1,2), worst (1.3,2.4) gives true.
        /// </summary>
        private bool SmplxSize() {
            float input, input2;
            uint i, j;
            bool returnValue = false;
            j = 0;
            for (i = 0; i < m_NumberOfDimensions; i++) {
                input = m_Vertex[i, m_Best1] + 0.5f;
                input2 = m_Vertex[i, m_Worst1] + 0.5f;
                if (input < input2) {
                    input = input2 - input;
                }
                else {
                    input = input - input2;
                }
                if (input <= m_CriticalValue) {
                    j++;
                }
            }
            if (j == m_NumberOfDimensions) {
                returnValue = true;
            }

            return returnValue;
        } // End Function SmplxSize
    }
} // End Namespace FunctionOptimization
