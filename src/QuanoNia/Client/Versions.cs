/*
 * Exposes an array of Version objects through IVector; VVersions must be assigned before Count or
 * GetAt, which read the array directly.
 */
using QuanoNia.COM;

namespace QuanoNia.Client
{
    public class Versions: IVector
    {
        Version[] m_VVersions;

        public Version[] VVersions
        {
            get { return m_VVersions; }
            set { m_VVersions = value; }
        }

        public int Count
        {
            get { return m_VVersions.Length; }
        }

        public object GetAt(int index)
        {
            return m_VVersions[index];
        }

        public Versions()
        {

        }

		
    }
}
