// PLACEHOLDER: to be written
namespace GAMS
{
    public class gdxcs
    {
        public gdxcs(ref string msg) { }
        public int gdxErrorStr(int n, ref string s) { throw new System.NotImplementedException(); }
        public int gdxGetLastError() { throw new System.NotImplementedException(); }
        public int gdxFindSymbol(string name, ref int index) { throw new System.NotImplementedException(); }
        public int gdxDataWriteStrStart(string name, string text, int dim, int typ, int userInfo) { throw new System.NotImplementedException(); }
        public int gdxDataWriteStr(string[] keys, double[] values) { throw new System.NotImplementedException(); }
        public int gdxDataWriteDone() { throw new System.NotImplementedException(); }
        public int gdxOpenRead(string fileName, ref int errNr) { throw new System.NotImplementedException(); }
        public int gdxOpenWrite(string fileName, string producer, ref int errNr) { throw new System.NotImplementedException(); }
        public int gdxOpenAppend(string fileName, string producer, ref int errNr) { throw new System.NotImplementedException(); }
        public int gdxClose() { throw new System.NotImplementedException(); }
        public int gdxResetSpecialValues() { throw new System.NotImplementedException(); }
        public int gdxSystemInfo(ref int symCount, ref int uelCount) { throw new System.NotImplementedException(); }
        public int gdxSymbolInfo(int symNr, ref string name, ref int dim, ref int typ) { throw new System.NotImplementedException(); }
        public int gdxDataReadStrStart(int symNr, ref int nrRecs) { throw new System.NotImplementedException(); }
        public int gdxDataReadStr(ref string[] keys, ref double[] values, ref int dimFirst) { throw new System.NotImplementedException(); }
        public int gdxDataReadDone() { throw new System.NotImplementedException(); }
        public int gdxMapValue(double d, ref int sv) { throw new System.NotImplementedException(); }
    }
}
