// Sustituye al servidor de aplicaciones WCF de Kactus (servicio IKBpVariaWCF), que esta maquina no tiene.
// Atiende net.tcp en 127.0.0.1:PUERTO con el framing .NET y la codificacion binaria de sesion de los
// paquetes cliente WCF; cada conexion es una sesion con su propio Servicio.
using KBpVariaBD.ServiceReference;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace KBpVariaWCF
{
    class Program
    {
        const string Ns = "http://kactus";
        static void Main(string[] args)
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            escucha.Start();
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + args[0] + "/KBpVariaWCF");
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                new Thread(() => Sesion(cliente)).Start();
            }
        }
        /// <summary>
        /// Lee el preambulo, responde cada mensaje y cierra la sesion con el registro de fin
        /// </summary>
        static void Sesion(TcpClient cliente)
        {
            using (cliente)
            {
                Stream red = cliente.GetStream();
                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                Servicio servicio = new Servicio();
                try
                {
                    int registro;
                    while ((registro = red.ReadByte()) != 0x0C)
                    {
                        // Version, mode, via and known-encoding records are skipped without
                        // checking their values. The via is read and thrown away, so any endpoint
                        // path is accepted, whereas a WCF net.tcp listener routes by the via and
                        // rejects an unknown one with a fault. Any other record, such as an
                        // upgrade request, closes the connection here without the fault record
                        // that WCF sends.
                        if (registro == 0x00)
                            Leer(red, 2);
                        else if (registro == 0x01 || registro == 0x03)
                            Leer(red, 1);
                        else if (registro == 0x02)
                            Leer(red, LeerLongitud(red));
                        else
                            return;
                    }
                    red.WriteByte(0x0B);
                    while ((registro = red.ReadByte()) == 0x06)
                    {
                        Message pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerLongitud(red))), buffers);
                        ArraySegment<byte> respuesta = codificador.WriteMessage(Atender(servicio, pedido), int.MaxValue, buffers);
                        red.WriteByte(0x06);
                        EscribirLongitud(red, respuesta.Count);
                        red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                    }
                    if (registro == 0x07)
                        red.WriteByte(0x07);
                }
                catch (IOException)
                {
                }
            }
        }
        static byte[] Leer(Stream red, int longitud)
        {
            byte[] datos = new byte[longitud];
            red.ReadExactly(datos);
            return datos;
        }
        /// <summary>
        /// Longitud de 7 bits por byte, primero los bajos, con el bit alto puesto mientras siguen bytes
        /// </summary>
        static int LeerLongitud(Stream red)
        {
            int valor = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int dato = red.ReadByte();
                if (dato < 0)
                    throw new EndOfStreamException();
                valor |= (dato & 0x7F) << desplazamiento;
                if ((dato & 0x80) == 0)
                    return valor;
            }
        }
        static void EscribirLongitud(Stream red, int valor)
        {
            for (; valor > 0x7F; valor >>= 7)
                red.WriteByte((byte)(valor | 0x80));
            red.WriteByte((byte)valor);
        }
        static DataContractSerializer Serializador(Type tipo, string nombre, Type[] conocidos)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, conocidos);
        }
        /// <summary>
        /// Invoca en el servicio la operacion que nombra la accion del pedido y arma su respuesta o la falla
        /// </summary>
        static Message Atender(Servicio servicio, Message pedido)
        {
            string accion = pedido.Headers.Action;
            string operacion = accion.Substring(accion.LastIndexOf('/') + 1);
            MethodInfo metodo = typeof(IKBpVariaWCF).GetMethod(operacion);
            Type[] conocidos = metodo.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            Message respuesta;
            try
            {
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(operacion, Ns);
                for (int i = 0; i < parametros.Length; i++)
                    if (!parametros[i].IsOut)
                        valores[i] = Serializador(parametros[i].ParameterType, parametros[i].Name, conocidos).ReadObject(lector);
                if (operacion != "ProgramLogin" && servicio.Usuario == null)
                    throw new FaultException("La sesion no ha sido iniciada, ingrese nuevamente");
                object resultado;
                lock (Servicio.Tablas)
                    resultado = metodo.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(pedido.Version, accion + "Response", new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(operacion + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, operacion + "Result", conocidos).WriteObject(escritor, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(parametros[i].ParameterType, parametros[i].Name, conocidos).WriteObject(escritor, valores[i]);
                    escritor.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException)
                    ex = ex.InnerException;
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), ex.Message, accion + "Response");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }
        class Cuerpo : BodyWriter
        {
            Action<XmlDictionaryWriter> escribir;
            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }
            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }
    }
}
