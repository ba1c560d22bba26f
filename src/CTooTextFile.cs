using UnityEngine;
using System.IO;

// 文本文件类
public class CTooTextFile : CTooFile {
	public TextReader m_TextReader;		// 文本读取对象
	public TextWriter m_TextWriter;		// 文本写入对象
	
	public CTooTextFile() {
		m_TextReader=null;
		m_TextWriter=null;
	}
	~CTooTextFile() {
		Close();
	}
	
	// 关闭文件
	public override void Close() {
		if( m_TextWriter!=null ) {
			// Flush before closing so buffered text reaches the file.
			m_TextWriter.Flush();
			m_TextWriter.Close();
			m_TextWriter.Dispose();
			m_TextWriter=null;
		}
		if( m_TextReader!=null ) {
			m_TextReader.Close();
			m_TextReader.Dispose();
			m_TextReader=null;
		}
		
		base.Close();
	}
	// 刷新缓冲区
	public override void Flush() {
		base.Flush();
		if( m_TextWriter!=null ) {
			m_TextWriter.Flush();
		}
	}
	
	// 读取一行
	public override string ReadLine() {
		return m_TextReader.ReadLine();
	}
	// 读取全部文本
	public string ReadAll() {
		return m_TextReader.ReadToEnd();
	}
	
	// 写字节
	public override void WriteByte(byte b) {
		// Writes the byte's decimal number as text, not the raw byte.
		m_TextWriter.Write((int)b);
	}
	// 写字符
	public override void WriteChar(char c) {
		m_TextWriter.Write(c);
	}
	// 写字符串
	public override void WriteString(string Str) {
		m_TextWriter.Write(Str);
	}
	public void Write(string Str) {
		m_TextWriter.Write(Str);
	}
	// 写行
	public override void WriteLine(string Str) {
		m_TextWriter.WriteLine(Str);
	}
	
};

// 简易文件辅助类
public static class CTooFileHelper {
	static public byte[] m_CopyBuffer=new byte[1<<16];
	
	// 复制(-1直到结尾)
	static public void MyCopyTo(this Stream Input,Stream Output,int Size=-1) {
		int Length;
		// The shared static buffer makes concurrent calls on different threads corrupt each
		// other's data.
		while( (Length=Input.Read(m_CopyBuffer,0,(Size>=0 && Size<m_CopyBuffer.Length)?Size:m_CopyBuffer.Length))>0 ) {
			// A negative Size copies to the end of Input; Size 0 reads nothing and writes
			// nothing.
			if( Size>=0 ) {
				Size-=Length;
				if( Size<=0 ) {
					// On the last chunk Size has gone zero, so Length+Size writes only
					// the bytes still owed. Example: Size 100 reads and writes 100.
					Output.Write(m_CopyBuffer,0,Length+Size);
					break;
				}
			}
			
			Output.Write(m_CopyBuffer,0,Length);
		}
	}
}
