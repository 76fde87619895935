/*
 * Samples the assigned speed descriptor's speed across its progress range and writes the samples
 * as a Time,Speed CSV file under the persistent data path, replacing any earlier file.
 */
using UnityEngine;

using System.IO;
using System.Text;

namespace SonicDash.Utils
{
public class SpeedGraphExaminer: MonoBehaviour
{
    [SerializeField] SpeedDescriptor m_speedDescriptor;

    public void LogOutGraph()
    {
        StringBuilder tBuilder = new StringBuilder();

        if (m_speedDescriptor == null) 
        {
            return;
        }

        float tEnd = m_speedDescriptor.GetMaxProgress();

        float tSpeed = 0f;

        tBuilder.AppendLine("Time,Speed");

        // Steps by 0.5, so a max progress of 1.2 yields rows at 0, 0.5 and 1.
        for (float iTime = 0f;  iTime <= tEnd; iTime += 0.5f)
        {
            tSpeed = m_speedDescriptor.GetSpeedAtProgress(iTime);
            tBuilder.AppendLine(iTime + "," + tSpeed);
        }

        string tFileDest = Application.persistentDataPath + "/SpeedGraphLog.csv";
        File.WriteAllText(tFileDest, tBuilder.ToString());
    }
}
}
