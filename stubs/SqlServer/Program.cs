// Stand-in for the SQL Server that the tax application installs, which cannot be had here.
// A TDS server on 127.0.0.1, just enough for System.Data.SqlClient: it takes one user and password
// and runs only BackupSql's "BACKUP DATABASE [db] TO DISK = 'path'", writing to that path the
// database's data, a copy of <folder>/<db>.mdf.
// Usage: mono SqlServer.exe <user> <password> <folder> [port, 1433 by default]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static string usuario, password, carpeta;
        static readonly Regex backup = new Regex(@"^\s*BACKUP\s+DATABASE\s+\[((?:[^\]]|\]\])+)\]\s+TO\s+DISK\s*=\s*'((?:[^']|'')*)'\s*$", RegexOptions.IgnoreCase);

        static void Main(string[] args)
        {
            usuario = args[0];
            password = args[1];
            carpeta = args[2];
            int port = args.Length > 3 ? int.Parse(args[3]) : 1433;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}");
            // SqlClient pools connections and reuses them without a new login: one thread each.
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Atender(client)) { IsBackground = true }.Start();
            }
        }

        static void Atender(TcpClient client)
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                byte tipo;
                byte[] msg;
                while ((msg = LeerMensaje(ns, out tipo)) != null)
                {
                    if (tipo == 0x12) Enviar(ns, Prelogin());
                    else if (tipo == 0x10) Enviar(ns, Login(msg));
                    else if (tipo == 0x01) Enviar(ns, Batch(msg));
                }
            }
        }

        // A message: packets of an 8-byte header (type, status with bit 0 on the last packet,
        // big-endian length with the header) and a body.
        static byte[] LeerMensaje(Stream s, out byte tipo)
        {
            MemoryStream msg = new MemoryStream();
            byte[] hdr = new byte[8];
            tipo = 0;
            do
            {
                if (!Leer(s, hdr)) return null;
                tipo = hdr[0];
                byte[] body = new byte[(hdr[2] << 8 | hdr[3]) - 8];
                if (!Leer(s, body)) return null;
                msg.Write(body, 0, body.Length);
            } while ((hdr[1] & 1) == 0);
            return msg.ToArray();
        }

        static bool Leer(Stream s, byte[] buf)
        {
            for (int n = 0, r; n < buf.Length; n += r)
                if ((r = s.Read(buf, n, buf.Length - n)) == 0) return false;
            return true;
        }

        static void Enviar(Stream s, byte[] body)
        {
            byte[] hdr = { 0x04, 0x01, (byte)((body.Length + 8) >> 8), (byte)(body.Length + 8), 0, 0, 1, 0 };
            s.Write(hdr, 0, 8);
            s.Write(body, 0, body.Length);
        }

        // VERSION and ENCRYPTION = 0x02 (not supported), so the login comes in clear.
        static byte[] Prelogin()
        {
            return new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 };
        }

        static byte[] Login(byte[] msg)
        {
            string user = Cadena(msg, 40);
            byte[] pwd = new byte[LE16(msg, 46) * 2];
            // The client swaps the nibbles of each byte, then XORs it with 0xA5.
            for (int i = 0; i < pwd.Length; i++)
            {
                int b = msg[LE16(msg, 44) + i] ^ 0xA5;
                pwd[i] = (byte)(b << 4 | b >> 4);
            }
            if (user != usuario || Encoding.Unicode.GetString(pwd) != password)
                return Error(18456, 14, $"Login failed for user '{user}'.");

            MemoryStream tok = new MemoryStream();
            byte[] prog = Encoding.Unicode.GetBytes("SQL Server");
            tok.WriteByte(0xAD);
            Escribir(tok, BitConverter.GetBytes((short)(1 + 4 + 1 + prog.Length + 4)));
            Escribir(tok, new byte[] { 1, 0x74, 0, 0, 4, (byte)(prog.Length / 2) });
            Escribir(tok, prog);
            Escribir(tok, new byte[] { 16, 0, 0, 0 });
            Escribir(tok, Done(0));
            return tok.ToArray();
        }

        static byte[] Batch(byte[] msg)
        {
            // The ALL_HEADERS block comes first; its first 4 bytes are its length.
            int ini = BitConverter.ToInt32(msg, 0);
            string qry = Encoding.Unicode.GetString(msg, ini, msg.Length - ini);
            Match m = backup.Match(qry);
            if (!m.Success) return Error(102, 15, "Only BACKUP DATABASE [db] TO DISK = 'path' is supported.");
            string bd = m.Groups[1].Value.Replace("]]", "]");
            string mdf = Path.Combine(carpeta, bd + ".mdf");
            if (!File.Exists(mdf)) return Error(911, 16, $"Database '{bd}' does not exist.");
            File.Copy(mdf, m.Groups[2].Value.Replace("''", "'"), true);
            return Done(0);
        }

        static byte[] Error(int numero, byte clase, string texto)
        {
            MemoryStream tok = new MemoryStream();
            byte[] txt = Encoding.Unicode.GetBytes(texto);
            tok.WriteByte(0xAA);
            Escribir(tok, BitConverter.GetBytes((short)(4 + 1 + 1 + 2 + txt.Length + 1 + 1 + 4)));
            Escribir(tok, BitConverter.GetBytes(numero));
            Escribir(tok, new byte[] { 1, clase });
            Escribir(tok, BitConverter.GetBytes((short)(txt.Length / 2)));
            Escribir(tok, txt);
            Escribir(tok, new byte[] { 0, 0, 0, 0, 0, 0 });
            Escribir(tok, Done(2));
            return tok.ToArray();
        }

        // DONE: status, current command, row count.
        static byte[] Done(short status)
        {
            byte[] tok = new byte[13];
            tok[0] = 0xFD;
            BitConverter.GetBytes(status).CopyTo(tok, 1);
            return tok;
        }

        static string Cadena(byte[] msg, int pos)
        {
            return Encoding.Unicode.GetString(msg, LE16(msg, pos), LE16(msg, pos + 2) * 2);
        }

        static int LE16(byte[] b, int pos) { return b[pos] | b[pos + 1] << 8; }

        static void Escribir(Stream s, byte[] b) { s.Write(b, 0, b.Length); }
    }
}
