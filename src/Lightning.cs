using UnityEngine;

/// <summary>
/// A bolt from this object to targetTransform, drawn through the object's LineRenderer for a
/// set time.
/// </summary>
public class Lightning : MonoBehaviour
{
    public Transform targetTransform;
    public float m_Duration = 0.5f;
    public int m_Segments = 8;
    /// Largest sideways offset of a point of the bolt.
    public float m_Jitter = 0.3f;
    float m_TimeLeft;
    LineRenderer m_Line;

    void Awake()
    {
        m_Line = GetComponent<LineRenderer>();
    }

    public void Run()
    {
        m_TimeLeft = m_Duration;
        Draw();
    }

    public void Clear()
    {
        m_TimeLeft = 0.0f;
        if (null != m_Line)
        {
            m_Line.SetVertexCount(0);
        }
    }

    public bool GetIsPlaying()
    {
        return m_TimeLeft > 0.0f;
    }

    void Update()
    {
        if (m_TimeLeft <= 0.0f)
        {
            return;
        }
        m_TimeLeft -= Time.deltaTime;
        if (m_TimeLeft <= 0.0f)
        {
            Clear();
        }
        else
        {
            Draw();
        }
    }

    /// A new jagged path each frame; the ends stay on the two objects.
    void Draw()
    {
        if (null == m_Line || null == targetTransform)
        {
            return;
        }
        Vector3 Start = transform.position;
        Vector3 End = targetTransform.position;
        m_Line.SetVertexCount(m_Segments + 1);
        for (int i = 0; i <= m_Segments; i++)
        {
            Vector3 Point = Vector3.Lerp(Start, End, (float)i / m_Segments);
            if (i > 0 && i < m_Segments)
            {
                Point += Random.insideUnitSphere * m_Jitter;
            }
            m_Line.SetPosition(i, Point);
        }
    }
}
