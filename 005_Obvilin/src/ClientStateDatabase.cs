using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Almacén local del cliente: identidad de nodo, pareado de cuentas, licencia, configuración y listas IP.
/// </summary>
[DatabaseAccessorsMustUseLock(nameof(_lock))]
sealed partial class ClientStateDatabase:LocalDatabase
{
	public ClientStateDatabase(FolderPath sqliteArchivo, string strCadenaConexión, ILogger logger):
		base(sqliteArchivo, strCadenaConexión, logger) {}

	private SettingsStore _session;

	/// <summary>
	/// Returns null until AfterInitialized has run.
	/// </summary>
	public SettingsStore GetSession() => _session;

	void SetSession(SettingsStore value) => _session = value;

	/// <summary>
	/// Se llama al crear o abrir la DB; aquí se crea el almacén de configuración.
	/// </summary>
	protected override void AfterInitialized()
	{
		// The settings store is created only after the tables exist, so it must not be used before
		// initialization.
		SetSession(new SettingsStore(this));
	}

	private readonly object _lock = new object();

	protected override IReadOnlyList<ILocalDatabaseOperation<LocalDatabase>> GetAllOperations()
	{
		// Operations run in this order at startup, so each column-adding step comes after the step
		// that creates its table. New steps belong at the end so existing databases pick them up
		// without earlier steps changing meaning.
		return new ILocalDatabaseOperation<LocalDatabase>[]
		{
			new CreateNodeIdentityTableOperation(), // Identidad de nodo
			new CreateSettingsTableOperation(), // Configuración
			new CreateAccountPairingTableOperation(), // Pareado de cuentas
			new CreateLicenseCheckTableOperation(), // Licencias
			new AddAccountPairingPayloadOperation(), // Pareado de cuentas
			new CreateIpListTablesOperation(), // Listas IP
			new AddIpListEntryCountryCodeOperation(), // Listas IP
			new AddAccountWideNameColumnOperation(), // Identidad de nodo
			new AddIpListTypeColumnsOperation() // Listas IP
		};
	}

	/// <summary>
	/// Tabla identidad de nodo.
	/// </summary>
	private static readonly SqliteTableColumnDef<string> fNODEID = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588293), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<byte[]> fPRIVATEKEY = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588338), StringTable.GetPropertyName(-1584590056), false, null);
	private static readonly SqliteTableColumnDef<byte[]> fCERTIFICADONODO = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588327), StringTable.GetPropertyName(-1584590056), false, null);
	private static readonly SqliteTableColumnDef<byte[]> fCERTIFICADOINTERMEDIO = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588377), StringTable.GetPropertyName(-1584590056), false, null);
	private static readonly SqliteTableColumnDef<byte[]> fCERTIFICADOROOT = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588411), StringTable.GetPropertyName(-1584590056), false, null);
	private static readonly SqliteTableColumnDef<string> fNODEENVID = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588397), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fACCOUNTWIDENAME = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584627500), StringTable.GetPropertyName(-1584590073), false, null);

	public static SqliteTableDef NodeIdentityTable = new SqliteTableDef("NodeIdentity", StringTable.GetPropertyName(-1584592523))
	{
		fNODEID,
		fPRIVATEKEY,
		fCERTIFICADONODO,
		fCERTIFICADOINTERMEDIO,
		fCERTIFICADOROOT,
		fNODEENVID,
		fACCOUNTWIDENAME
	};

	/// <summary>
	/// Tabla de pareado de cuentas.
	/// </summary>
	private static readonly SqliteTableColumnDef<byte[]> fCPayload = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584627550), StringTable.GetPropertyName(-1584590056), true, null);
	private static readonly SqliteTableColumnDef<byte[]> fCACTIVITYTOKEN = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584627536), StringTable.GetPropertyName(-1584590056), true, null);

	public static SqliteTableDef AccountPairingTable = new SqliteTableDef("AccountPairing", StringTable.GetPropertyName(-1584592523))
	{
		fCPayload,
		fCACTIVITYTOKEN
	};

	/// <summary>
	/// Tabla con el payload de licencia.
	/// </summary>
	private static readonly SqliteTableColumnDef<byte[]> feCPayload = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584627550), StringTable.GetPropertyName(-1584590056), true, null);

	public static SqliteTableDef LicenseCheckTable = new SqliteTableDef("LicenseCheck", StringTable.GetPropertyName(-1584592523))
	{
		feCPayload
	};

	/// <summary>
	/// Tabla de configuración (settings).
	/// </summary>
	private static readonly SqliteTableColumnDef<string> fSETTINGSKEY = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584627596), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fSETTINGSUPDATEVALUETYPE = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584575317), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fSETTINGSUPDATEVALUEVALUE = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584586929), StringTable.GetPropertyName(-1584590073), true, null);

	public static readonly SqliteTableDef SettingsTable = new SqliteTableDef("Settings", StringTable.GetPropertyName(-1584592523))
	{
		fSETTINGSKEY,
		fSETTINGSUPDATEVALUETYPE,
		fSETTINGSUPDATEVALUEVALUE
	};

	/// <summary>
	/// Tabla de listas IP.
	/// </summary>
	private static readonly SqliteTableColumnDef<Guid> fIPLISTREF = new SqliteTableColumnDef<Guid>(StringTable.GetPropertyName(-1584627617), StringTable.GetPropertyName(-1584590056), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTTYPE = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584575317), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTNAME = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588458), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTDESCRIPTION = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588275), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTHANDLER = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584627631), StringTable.GetPropertyName(-1584590073), true, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTKEY = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584627652), StringTable.GetPropertyName(-1584590073), true, null);

	public static SqliteTableDef IpListTable = new SqliteTableDef(StringTable.GetPropertyName(-1584627697), StringTable.GetPropertyName(-1584592523))
	{
		fIPLISTREF,
		fIPLISTTYPE,
		fIPLISTNAME,
		fIPLISTDESCRIPTION,
		fIPLISTHANDLER,
		fIPLISTKEY
	};

	/// <summary>
	/// Tabla de entradas de las listas IP.
	/// </summary>
	private static readonly SqliteTableColumnDef<Guid> fIPLISTENTRYREF = new SqliteTableColumnDef<Guid>(StringTable.GetPropertyName(-1584627617), StringTable.GetPropertyName(-1584590056), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTENTRYIP = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTENTRYDESCRIPTION = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588275), StringTable.GetPropertyName(-1584590073), false, null);
	private static readonly SqliteTableColumnDef<string> fIPLISTENTRYCOUNTRYCODE = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587380), StringTable.GetPropertyName(-1584590073), true, null);
	/// <summary>
	/// Static field initializers run in textual order, so IpListTable must stay declared above this
	/// line. Otherwise its IDColumn would still be null when this reference column is built.
	/// </summary>
	private static readonly SqliteTableColumnDef<long> fIPLISTID = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584627683), StringTable.GetPropertyName(-1584589950), false, IpListTable.IDColumn);

	public static SqliteTableDef IpListEntryTable = new SqliteTableDef(StringTable.GetPropertyName(-1584627690), StringTable.GetPropertyName(-1584592523))
	{
		fIPLISTENTRYREF,
		fIPLISTENTRYIP,
		fIPLISTENTRYDESCRIPTION,
		fIPLISTID,
		fIPLISTENTRYCOUNTRYCODE
	};

	/// <summary>
	/// These are parsed once at type load. A malformed string would make every use of this class
	/// fail with a type initialization error.
	/// </summary>
	private static readonly Guid firstFixedId = Guid.Parse(StringTable.GetPropertyName(-1584626718));
	private static readonly Guid secondFixedId = Guid.Parse(StringTable.GetPropertyName(-1584626729));
	private static readonly Guid thirdFixedId = Guid.Parse(StringTable.GetPropertyName(-1584626808));
	private static readonly Guid fourthFixedId = Guid.Parse(StringTable.GetPropertyName(-1584626819));

	/// <summary>
	/// Borra todas las identidades, licencias y pareados.
	/// </summary>
	public void ClearAllTables()
	{
	// Only identity, pairing and licence rows are cleared. Settings and IP lists are kept.
	lock (_lock) // Database accessors get locked
	{
		foreach (SqliteTableDef TablaDef in new[] { NodeIdentityTable, AccountPairingTable, LicenseCheckTable })
		{
			TablaDef.DeleteAbsolutelyAllRows(_sqliteConnection);
		}
	}
	}

	/// <summary>
	/// Guarda la identidad de nodo.
	/// </summary>
	public void SaveNodeIdentity(NodeIdentity nodeIden){
		lock (_lock) // Database accessors get locked
		{
			NodeIdentityTable.UpdateOnlyRow(_sqliteConnection,
				fNODEID.Value(nodeIden.GetNodeId().ToString()),
				fPRIVATEKEY.Value(nodeIden.GetPrivateKey()),
				fCERTIFICADONODO.Value(nodeIden.GetNodeCertificate()),
				fCERTIFICADOINTERMEDIO.Value(nodeIden.GetIntermediateCertificate()),
				fCERTIFICADOROOT.Value(nodeIden.GetRootCertificate()),
				fNODEENVID.Value(nodeIden.GetEnvironmentId().ToString()),
				fACCOUNTWIDENAME.Value(nodeIden.GetAccountWideName())
			);
		}
	}

	/// <summary>
	/// Each query gets its own scope so whatever the query adds is released when the using block
	/// ends.
	/// </summary>
	TableScope ExecutionToDispose()=>new TableScope();

	/// <summary>
	/// Lee la identidad de este nodo, o null si no tiene la información de identidad guardada en el almacén local.
	/// </summary>
	public NodeIdentity LoadNodeIdentity(){ // Nullable
		lock (_lock) // Database accessors get locked
		{
			using (TableScope Ejecución=ExecutionToDispose()){
				SqliteDataReader Lector=NodeIdentityTable
					.Select(fNODEID, fPRIVATEKEY, fCERTIFICADONODO, fCERTIFICADOINTERMEDIO, fCERTIFICADOROOT, fNODEENVID, fACCOUNTWIDENAME)
					.Execute(_sqliteConnection, false, null, false, Ejecución);

				bool PuedeSerleído= Lector.HasRows;
				if(PuedeSerleído){
					// Dapper maps result columns to DTO properties by name, which is why the DTO
					// property names must stay unchanged and match the stored column names.
					ParsedNodeIdentityTableValues Valores=Dapper.SqlMapper.Parse<ParsedNodeIdentityTableValues>(Lector).FirstOrDefault();
					Guid NodeID, EnviroID;
					// A row whose node or environment id is not a valid Guid is treated the same
					// as no identity at all, so the caller gets null and not a half-built object.
					if( Valores!=null
					 && Guid.TryParse(Valores.nodeID,out NodeID)
					 && Guid.TryParse(Valores.environmentID, out EnviroID)){
						return new NodeIdentity(NodeID, Valores.privateKey, Valores.nodeCertificate, Valores.intermediateCertificate, Valores.rootCertificate, EnviroID, Valores.accountWideName);
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Dto interno para mapeos desde una base de datos.
	/// </summary>
	[KeepNames]
	private class ParsedNodeIdentityTableValues
	{
		public string nodeID {get;set;}
		public byte[] privateKey {get;set;}
		public byte[] nodeCertificate {get;set;}
		public byte[] intermediateCertificate {get;set;}
		public byte[] rootCertificate {get;set;}
		public string environmentID {get;set;}
		public string accountWideName {get;set;}
	}

	/// <summary>
	/// Lee los datos de pareado de cuentas o null si no existen/son incoherentes.
	/// </summary>
	public (byte[] payload, byte[] activityToken)? LoadAccountPairing(){
		lock (_lock) // Database accessors get locked
		{
			using(TableScope Ejecución=ExecutionToDispose()){
				SqliteDataReader Lector=AccountPairingTable
					.Select(fCPayload, fCACTIVITYTOKEN)
					.Execute(_sqliteConnection, false, null, false, Ejecución);
				if(Lector.HasRows) {
					ParsedAccountPairingValues Valores=Dapper.SqlMapper.Parse<ParsedAccountPairingValues>(Lector).FirstOrDefault();
					// A pairing counts only when both payload and activity token are present. Rows
					// written before the token column existed have a null token and so read as
					// unpaired.
					if(Valores?.payload==null || Valores?.activityToken==null){
						return null;
					}
					return (Valores.payload, Valores.activityToken);
				}else{
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Guarda un pareado de cuentas.
	/// </summary>
	public void SaveAccountPairing(byte[] payload, byte[] activityToken){
		lock (_lock) // Database accessors get locked
		{
			AccountPairingTable.UpdateOnlyRow(_sqliteConnection,
				fCPayload.Value(payload),
				fCACTIVITYTOKEN.Value(activityToken)
			);
		}
	}

	/// <summary>
	/// Lee el último payload de licencia guardado o null si no existe.
	/// </summary>
	public byte[] LoadLicenseCheck(){
	lock (_lock) // Database accessors get locked
	{
		using (var Ejecución=ExecutionToDispose()){
			SqliteDataReader Lector=LicenseCheckTable
				.Select(feCPayload)
				.Execute(_sqliteConnection, false, null, false, Ejecución);

			if (Lector.HasRows){
				// A row whose payload is null reads the same as no row.
				return Dapper.SqlMapper.Parse<ParsedLicenseCheckValues>(Lector).FirstOrDefault()?.payload;
			}
			return null;
		}
	}
	}

	///<summary>
	/// Guarda el payload de licencia.
	///</summary>
	public void SaveLicenseCheck(byte[] payload){
	lock (_lock) // Database accessors get locked
	{
		LicenseCheckTable.UpdateOnlyRow(_sqliteConnection,
			feCPayload.Value(payload)
		);
	}
	}

	/// <summary>
	/// Guarda un valor en la configuración.
	/// </summary>
	public void SetStringSetting(string key, string value)
	{
	lock (_lock) // Database accessors get locked
	{
		var updateCondition = fSETTINGSKEY.Value(key);
		var updateValueType = fSETTINGSUPDATEVALUETYPE.Value(SettingType.String.ToString());
		var updateValueValue = fSETTINGSUPDATEVALUEVALUE.Value(value);
		var Updater1=SettingsTable.GetUpdater(_sqliteConnection);
		try{
			Updater1.SetCondition(updateCondition);
			Updater1.SetUpdateValues(updateValueType, updateValueValue);
			// This is an upsert: the row is updated first, and it is inserted only when no row
			// with this key was changed. Calling it twice with the same key leaves a single row.
			if (Updater1.Update(false)==0){ // Si no hizo update (porque no existe la fila)
				var Inserter=SettingsTable.GetInserter(_sqliteConnection);
				try{
					Inserter.Set(updateCondition, updateValueType, updateValueValue);
					Inserter.Insert(null, false, false);
				}finally{
					Inserter?.Dispose();
				}
			}
		}finally{
			Updater1?.Dispose();
		}
	}
	}

	/// <summary>
	/// Guarda un bool en la configuración.
	/// </summary>
	public void SetBoolSetting(string key, bool value)
	{
	lock (_lock) // Database accessors get locked
	{
		var updateCondition = fSETTINGSKEY.Value(key);
		var updateValueType = fSETTINGSUPDATEVALUETYPE.Value(SettingType.Bool.ToString());
		// The value is stored as the text of bool.TrueString or bool.FalseString, the exact
		// strings that GetBoolSetting compares against.
		var updateValueValue = fSETTINGSUPDATEVALUEVALUE.Value(value ? bool.TrueString : bool.FalseString);
		var Updater2=SettingsTable.GetUpdater(_sqliteConnection);
		try{
			Updater2.SetCondition(updateCondition);
			Updater2.SetUpdateValues(updateValueType, updateValueValue);
			// Same upsert as in SetStringSetting: update the row and insert it only when zero rows
			// were changed.
			if (Updater2.Update(false)==0){ // Si no hizo update (porque no existe la fila)
				// Crea la fila
				var Inserter=SettingsTable.GetInserter(_sqliteConnection);
				try{
					Inserter.Set(updateCondition, updateValueType, updateValueValue);
					Inserter.Insert(null, false, false);
				}finally{
					Inserter?.Dispose();
				}
			}
		}finally{
			Updater2?.Dispose();
		}
	}
	}

	/// <summary>
	/// Convierte un array de bytes en una cadena.
	/// </summary>
	static string ConvertBinaryValueToAString(byte[] source)
	{
		// Each byte becomes two lowercase hex digits, so the capacity is twice the length. For
		// example, bytes 0x0A and 0xFF give "0aff".
		StringBuilder Resultado = new StringBuilder(source.Length * 2);
		foreach (byte Byte in source)
		{
			Resultado.AppendFormat("{0:x2}", Byte);
		}
		return Resultado.ToString();
	}

	/// <summary>
	/// Convierte una cadena en un array de bytes o null si la cadena no tiene el formato válido para convertirla.
	/// </summary>
	static byte[] ConvertAStringValueToBinary(string source)
	{
		// An empty string reads as null, so an empty array saved with SetBytesSetting comes back
		// as the caller's default value.
		if (string.IsNullOrEmpty(source))
		{
			return null;
		}
		try
		{
			var Largo = source.Length;
			// For an odd length such as "abc", the array gets one byte and the second Substring
			// call throws. Non-hex text makes Convert.ToByte throw too. Both cases end up
			// returning null.
			byte[] Resultado = new byte[Largo / 2];
			for (int Saltos = 0; Saltos < Largo; Saltos += 2)
			{
				Resultado[Saltos / 2] = Convert.ToByte(source.Substring(Saltos, 2), 16);
			}
			return Resultado;
		}
		catch
		{ }

		return null;
	}

	/// <summary>
	/// Guarda un array de bytes en la configuración.
	/// </summary>
	public void SetBytesSetting(string key, byte[] value)
	{
	lock (_lock) // Database accessors get locked
	{
		var updateCondition = fSETTINGSKEY.Value(key);
		var updateValueType = fSETTINGSUPDATEVALUETYPE.Value(SettingType.Bytes.ToString());
		var updateValueValue = fSETTINGSUPDATEVALUEVALUE.Value(value == null ? null : ConvertBinaryValueToAString(value));
		var Updater12=SettingsTable.GetUpdater(_sqliteConnection);
		try{
			Updater12.SetCondition(updateCondition);
			Updater12.SetUpdateValues(updateValueType, updateValueValue);
			// Same upsert as in SetStringSetting. A null value is stored as null and reads back as
			// the default.
			if (Updater12.Update(false)==0){ // Si no hizo update (porque no existe la fila)
				var Inserter=SettingsTable.GetInserter(_sqliteConnection);
				try{
					Inserter.Set(updateCondition, updateValueType, updateValueValue);
					Inserter.Insert(null, false, false);
				}finally{
					Inserter?.Dispose();
				}
			}
		}finally{
			Updater12?.Dispose();
		}
	}
	}

	/// <summary>
	/// Lee un valor de la configuración. Devuelve el valor (o defaultValue en caso de no existir la fila).
	/// </summary>
	public string GetStringSetting(string key, string defaultValue)
	{
	lock (_lock) // Database accessors get locked
	{
		using (var Ejecución=ExecutionToDispose()){
			SqliteDataReader Lector=SettingsTable
				.Select(fSETTINGSKEY, fSETTINGSUPDATEVALUETYPE, fSETTINGSUPDATEVALUEVALUE)
				.Where(fSETTINGSKEY.Eq(key) & fSETTINGSUPDATEVALUETYPE.Eq(SettingType.String.ToString()))
				.Execute(_sqliteConnection, false, null, false, Ejecución);

			if (Lector.HasRows){
				var Valores=Dapper.SqlMapper.Parse<SettingsValues>(Lector).FirstOrDefault();
				if(Valores!=null){
					// The value column can hold null, and a stored null also falls back to the
					// default value.
					return Valores.value ?? defaultValue;
				}
			}
		}
		return defaultValue;
	}
	}

	/// <summary>
	/// Lee un valor de la configuración. Devuelve el valor (o valorPorDefecto en caso de no existir la fila).
	/// </summary>
	public bool GetBoolSetting(string key, bool valorPorDefecto)
	{
	lock (_lock) // Database accessors get locked
	{
		using (var Ejecución=ExecutionToDispose()){
			SqliteDataReader Lector=SettingsTable
				.Select(fSETTINGSKEY, fSETTINGSUPDATEVALUETYPE, fSETTINGSUPDATEVALUEVALUE)
				.Where(fSETTINGSKEY.Eq(key) & fSETTINGSUPDATEVALUETYPE.Eq(SettingType.Bool.ToString()))
				.Execute(_sqliteConnection, false, null, false, Ejecución);
			if (Lector.HasRows){
				var Valores=Dapper.SqlMapper.Parse<SettingsValues>(Lector).FirstOrDefault();
				if(Valores!=null){
					// The comparison is exact and case-sensitive. Any text other than "True" or
					// "False" gives the default value.
					if (Valores.value == bool.TrueString){
						return true;
					}else if(Valores.value == bool.FalseString) {
						return false;
					}else {
						return valorPorDefecto;
					}
				}
			}
		}
		return valorPorDefecto;
	}
	}

	/// <summary>
	/// Lee un valor de la configuración. Devuelve el valor (o valorPorDefecto en caso de no existir la fila o no tener el formato esperado).
	/// </summary>
	public byte[] GetBytesSetting(string key, byte[] valorPorDefecto)
	{
	lock (_lock) // Database accessors get locked
	{
		using (var Ejecución=ExecutionToDispose())
		{
			SqliteDataReader Lector=SettingsTable
				.Select(fSETTINGSKEY, fSETTINGSUPDATEVALUETYPE, fSETTINGSUPDATEVALUEVALUE)
				.Where(fSETTINGSKEY.Eq(key) & fSETTINGSUPDATEVALUETYPE.Eq(SettingType.Bytes.ToString()))
				.Execute(_sqliteConnection, false, null, false, Ejecución);

			if (Lector.HasRows){
				var Valores=Dapper.SqlMapper.Parse<SettingsValues>(Lector).FirstOrDefault();
				if(Valores!=null){
					// Text that is not valid hex, or is empty, gives the default value instead of
					// throwing.
					byte[] Bytes=ConvertAStringValueToBinary(Valores.value);
					return Bytes ?? valorPorDefecto;
				}
			}
		}
		return valorPorDefecto;
	}
	}

	/// <summary>
	/// Obtiene todas las entradas de todas las listas.
	/// </summary>
	public IReadOnlyList<IpListEntry> GetAllIpListEntries(){
		lock (_lock) // Database accessors get locked
		{
			using (TableScope Ejecución=ExecutionToDispose())
			using (SqliteDataReader Lector=IpListEntryTable
				.SelectAllFields()
				.Execute(_sqliteConnection, false, null, false, Ejecución)){

				var Resultado = new List<IpListEntry>();
				foreach (var Valor in Dapper.SqlMapper.Parse<ParsedIPListEntryValues>(Lector)){
					// Rows missing any required field are skipped silently instead of failing the
					// whole read.
					if( Valor.id==null
					 || Valor.@ref==null
					 || Valor.description==null
					 || Valor.list==null
					 || Valor.ip==null) {
						continue;
					}

					// Entries whose stored text no longer parses as a range are left out of the
					// result.
					var IP= IPRange.ParseOrNull(Valor.ip);
					if(IP==null) {
						continue;
					}

					Resultado.Add(new IpListEntry(Valor.id.Value, Valor.@ref.Value, Valor.description, Valor.list.Value, IP, Valor.countryCode));
				}
				return Resultado;
			}
		}
	}

	/// <summary>
	/// Obtiene las entradas de la lista con la ref indicada.
	/// </summary>
	public IReadOnlyList<IpListEntry> GetIpListEntriesByRef(Guid listRef)
	{
		lock (_lock) // Database accessors get locked
		{
			// The lock is re-entrant for the same thread, so calling GetIpLists while holding it
			// does not block.
			IpList listMetadata = GetIpLists(null).FirstOrDefault(l => l.GetListRef() == listRef);

			if (listMetadata == null)
			{
				// An unknown ref gives an empty list rather than null, unlike the other lookups.
				return Array.Empty<IpListEntry>();
			}

			using (TableScope Ejecución = ExecutionToDispose())
			using (SqliteDataReader Lector = IpListEntryTable
				.SelectAllFields()
				.Where(fIPLISTID.Eq(listMetadata.GetListId()))
				.Execute(_sqliteConnection, false, null, false, Ejecución))
			{
				List < IpListEntry > Resultado = new List<IpListEntry>();
				foreach (var Valor in Dapper.SqlMapper.Parse<ParsedIPListEntryValues>(Lector))
				{
					if (Valor.id == null || Valor.@ref == null || Valor.description == null || Valor.list == null || Valor.ip == null)
					{
						continue;
					}

					var IP = IPRange.ParseOrNull(Valor.ip);
					if (IP == null)
					{
						continue;
					}

					Resultado.Add(new IpListEntry(Valor.id.Value, Valor.@ref.Value, Valor.description, Valor.list.Value, IP, Valor.countryCode));
				}
				return Resultado;
			}
		}
	}

	/// <summary>
	/// Obtiene todas las listas, o solo las del tipo indicado.
	/// </summary>
	public IReadOnlyList<IpList> GetIpLists(GeoIPMode? type)
	{
		lock (_lock) // Database accessors get locked
		{
			using (TableScope Ejecución=ExecutionToDispose())
			using (SqliteDataReader Lector=IpListTable
				.SelectAllFields()
				.Execute(_sqliteConnection, false, null, false, Ejecución))
			{
				var Resultado = new List<IpList>();
				foreach (var Valor in Dapper.SqlMapper.Parse<ParsedIPListValues>(Lector)){
					if( Valor.id==null
						 || Valor.@ref==null
						 || Valor.type==null
						 || Valor.name==null) {
						continue;
					}

					// Enum.TryParse also accepts numeric strings, so IsDefined is needed to reject
					// numbers that are not real members. Rows with an unknown type are dropped.
					if( Enum.TryParse(Valor.type,out GeoIPMode tipo) && Enum.IsDefined(typeof(GeoIPMode),tipo)){
						// The type filter is applied after parsing, so a null argument returns
						// every list with a valid type.
						if(type!=null && type!=tipo){
							continue;
						}
						var ValorLista = new IpList(Valor.id.Value, Valor.@ref.Value, tipo, Valor.name, Valor.managedHandler, Valor.managedKey);
						Resultado.Add(ValorLista);
					}
				}
				return Resultado;
			}
		}
	}

	/// <summary>
	/// Obtiene una lista mediante su ref
	/// </summary>
	public IpList GetIpListByRef(Guid @ref)
	{
		lock (_lock) // Database accessors get locked
		{
			using (TableScope Ejecución=ExecutionToDispose())
			using (SqliteDataReader Lector=IpListTable
				.SelectAllFields()
				.Where(fIPLISTREF.Eq(@ref))
				.Execute(_sqliteConnection, false, null, false, Ejecución))
			{
				foreach (var Valor in Dapper.SqlMapper.Parse<ParsedIPListValues>(Lector))
				{
					if( Valor.id==null
						 || Valor.@ref==null
						 || Valor.type==null
						 || Valor.name==null) {
						continue;
					}

					// A row whose type does not parse is skipped, and the next row with the same
					// ref is tried.
					if( Enum.TryParse(Valor.type,out GeoIPMode tipo) && Enum.IsDefined(typeof(GeoIPMode),tipo)){
						return new IpList(Valor.id.Value, Valor.@ref.Value, tipo, Valor.name, Valor.managedHandler, Valor.managedKey);
					}
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Obtiene la lista con el handler y la clave de gestión indicados.
	/// </summary>
	public IpList FindIpListByManagedKey(string managedHandler, string managedKey)
	{
		lock (_lock) // Database accessors get locked
		{
			using (TableScope Ejecución=ExecutionToDispose())
			using (SqliteDataReader Lector=IpListTable
				.SelectAllFields()
				.Where(fIPLISTHANDLER.Eq(managedHandler) & fIPLISTKEY.Eq(managedKey))
				.Execute(_sqliteConnection, false, null, false, Ejecución))
			{
				foreach (var Valor in Dapper.SqlMapper.Parse<ParsedIPListValues>(Lector))
				{
					if( Valor.id==null
						 || Valor.@ref==null
						 || Valor.type==null
						 || Valor.name==null) {
						continue;
					}

					// When several lists share a handler and key, the first valid row wins.
					if( Enum.TryParse(Valor.type,out GeoIPMode tipo) && Enum.IsDefined(typeof(GeoIPMode),tipo)){
						return new IpList(Valor.id.Value, Valor.@ref.Value, tipo, Valor.name, Valor.managedHandler, Valor.managedKey);
					}
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Actualiza el nombre y la descripción de una lista mediante su ref.
	/// </summary>
	public void UpdateIpListNames(Guid @ref, string name, string description)
	{
		lock (_lock) // Database accessors get locked
		{
			using (var Updater = IpListTable.GetUpdater(_sqliteConnection))
			{
				Updater.SetCondition(fIPLISTREF.Value(@ref));
				// A null description is stored as an empty string, the same value AddIpList writes
				// for new lists.
				Updater.SetUpdateValues(
					fIPLISTNAME.Value(name),
					fIPLISTDESCRIPTION.Value(description ?? string.Empty));
				Updater.Update(false);
			}
		}
	}

	/// <summary>
	/// Crea una nueva lista IP y devuelve su ID, o null si el tipo no es válido o ya existe la ref o el mismo nombre con el mismo tipo.
	/// </summary>
	public long? AddIpList(Guid @ref, GeoIPMode type, string name, (string managedHandler, string managedKey)? managed)
	{
		lock (_lock) // Database accessors get locked
		{
			// A value cast from an integer that is not a declared member is rejected before
			// anything is written.
			if (!Enum.IsDefined(typeof(GeoIPMode), type))
			{
				return null;
			}

			// The ref must be unique, and so must the name within each type. The same name may
			// exist under a different type.
			if (IpListTable.Any(_sqliteConnection, SqliteConditionBuilder.Or(fIPLISTREF.Eq(@ref), SqliteConditionBuilder.And(fIPLISTNAME.Eq(name), fIPLISTTYPE.Eq(type.ToString())))))
			{
				return null;
			}

			var Inserter = IpListTable.GetInserter(_sqliteConnection);
			try
			{
				// New lists always start with an empty description. Handler and key are set only
				// for managed lists.
				Inserter.Set(fIPLISTREF.Value(@ref), fIPLISTNAME.Value(name), fIPLISTTYPE.Value(type.ToString()), fIPLISTDESCRIPTION.Value(string.Empty));
				if (managed.HasValue)
				{
					var Gestion = managed.Value;
					Inserter.Set(fIPLISTHANDLER.Value(Gestion.managedHandler), fIPLISTKEY.Value(Gestion.managedKey));
				}
				// Insert returns the id of the new row, which callers then use as listID for
				// entries.
				long ID=Inserter.Insert(null, false, false);
				return ID;
			}
			finally
			{
				Inserter?.Dispose();
			}
		}
	}

	/// <summary>
	/// Añade una nueva entrada a la lista indicada.
	/// Devuelve null si la lista no existe o ya existe una entrada con la misma ref.
	/// </summary>
	public IpListEntry AddIpListEntry(Guid @ref, long listID, IPRange ip, string description, string countryCode)
	{
		lock (_lock) // Database accessors get locked
		{
			// The list must exist first, so an entry is never written with a listID that points
			// nowhere.
			if(!IpListTable.Any(_sqliteConnection, IpListTable.IDColumn.Eq(listID))){ // Comprobar que existe el ID elegido
				return null;
			}

			// Refs are unique across all lists, not only within this one.
			if(IpListEntryTable.Any(_sqliteConnection, fIPLISTENTRYREF.Eq(@ref))){ // Comprobar que no existe la entrada
				return null;
			}

			var Inserter=IpListEntryTable.GetInserter(_sqliteConnection);
			try{
				Inserter.Set(fIPLISTENTRYREF.Value(@ref),
				             fIPLISTENTRYDESCRIPTION.Value(description),
				             fIPLISTENTRYIP.Value(ip.ToString()),
				             fIPLISTID.Value(listID),
				             fIPLISTENTRYCOUNTRYCODE.Value(countryCode));
				return new IpListEntry(Inserter.Insert(null, false, false), @ref, description, listID, ip, countryCode);
			}finally{
				Inserter?.Dispose();
			}
		}
	}

	/// <summary>
	/// Añade en una transacción las entradas cuya ref aún no existe. Devuelve null si la lista no existe.
	/// </summary>
	public IReadOnlyList<IpListEntry> AddIpListEntries(long listID, IReadOnlyList<(Guid @ref, string ip, string description)> entries)
	{
		lock (_lock) // Database accessors get locked
		{
			if (!IpListTable.Any(_sqliteConnection, IpListTable.IDColumn.Eq(listID)))
			{
				return null;
			}

			var Resultado = new List<IpListEntry>(entries.Count);
			// The whole batch commits together. If an exception is thrown before Commit, disposing
			// the transaction rolls back every insert from this call.
			using (SqliteTransaction Transaccion = _sqliteConnection.BeginTransaction())
			using (var Inserter = IpListEntryTable.GetInserter(_sqliteConnection))
			{
				foreach (var Entrada in entries)
				{
					// This check runs inside the same transaction, so a ref repeated within the
					// batch is inserted only once and later copies are skipped.
					if (!IpListEntryTable.Any(_sqliteConnection, fIPLISTENTRYREF.Eq(Entrada.@ref)))
					{
						Inserter.Set(fIPLISTENTRYREF.Value(Entrada.@ref),
							fIPLISTENTRYDESCRIPTION.Value(Entrada.description),
							fIPLISTENTRYIP.Value(Entrada.ip),
							fIPLISTID.Value(listID),
							fIPLISTENTRYCOUNTRYCODE.Value(null));
						long IDEntry = Inserter.Insert(null, false, false);
						Resultado.Add(new IpListEntry(IDEntry, Entrada.@ref, Entrada.description, listID, IPRange.ParseOrNull(Entrada.ip), string.Empty));
					}
				}
				Transaccion.Commit();
			}
			return Resultado;
		}
	}

	/// <summary>
	/// Actualiza la entrada con la ref indicada o la inserta si no existe.
	/// Devuelve false si la lista no existe.
	/// </summary>
	public bool SaveIpListEntry(Guid @ref, long listID, IPRange ip, string description, string countryCode)
	{
		lock (_lock) // Database accessors get locked
		{
			if (!IpListTable.Any(_sqliteConnection, IpListTable.IDColumn.Eq(listID)))
			{
				return false;
			}

			// An existing entry keeps its original list. Only ip, description and country code
			// change, even when a different listID is passed.
			if (IpListEntryTable.Any(_sqliteConnection, fIPLISTENTRYREF.Eq(@ref)))
			{
				var Updater = IpListEntryTable.GetUpdater(_sqliteConnection);
				Updater.SetCondition(fIPLISTENTRYREF.Value(@ref));
				Updater.SetUpdateValues(
					fIPLISTENTRYIP.Value(ip.ToString()),
					fIPLISTENTRYDESCRIPTION.Value(description),
					fIPLISTENTRYCOUNTRYCODE.Value(countryCode));
				Updater.Update(false);
				return true;
			}

			var Inserter = IpListEntryTable.GetInserter(_sqliteConnection);
			try
			{
				Inserter.Set(fIPLISTENTRYREF.Value(@ref),
					fIPLISTENTRYDESCRIPTION.Value(description),
					fIPLISTENTRYIP.Value(ip.ToString()),
					fIPLISTID.Value(listID),
					fIPLISTENTRYCOUNTRYCODE.Value(countryCode));
				Inserter.Insert(null, false, false);
				return true;
			}
			finally
			{
				Inserter?.Dispose();
			}
		}
	}

	/// <summary>
	/// Elimina una lista y sus entradas mediante su id. Devuelve false si no existía.
	/// </summary>
	public bool RemoveIpList(long id)
	{
		lock (_lock) // Database accessors get locked
		{
			// Comprobar que existe
			if (!IpListTable.Any(_sqliteConnection, IpListTable.IDColumn.Eq(id)))
			{
				return false;
			}
			// Entries are deleted before the list itself. The result is ignored because a list
			// with no entries returns false there.
			RemoveIpListEntries(id);
			return IpListTable.DeleteWhere(_sqliteConnection, IpListTable.IDColumn.Eq(id)) > 0;
		}
	}

	/// <summary>
	/// Elimina la entrada con la ref indicada si pertenece a la lista indicada y devuelve su id y su rango.
	/// </summary>
	public (long id,IPRange ip)? RemoveIpListEntry(Guid @ref, long listID)
	{
		lock (_lock) // Database accessors get locked
		{
			if (!IpListTable.Any(_sqliteConnection, IpListTable.IDColumn.Eq(listID)))
			{
				return null;
			}
			using (TableScope Ejecución=ExecutionToDispose())
			using (SqliteDataReader Lector=IpListEntryTable
				.SelectAllFields()
				.Where(fIPLISTENTRYREF.Eq(@ref))
				.Execute(_sqliteConnection, false, null, false, Ejecución)){

				if (Lector.HasRows){
					var Valores=Dapper.SqlMapper.Parse<ParsedIPListEntryValues>(Lector).FirstOrDefault();
					if(Valores==null){
						return null;
					}

					// Comprobar que pertenece a la lista indicada
					if (Valores.list != listID){
						return null;
					}

					long ID=Valores.id.Value;

					if (Valores.ip != null){
						IPRange ip=IPRange.ParseOrNull(Valores.ip);

						// Borrar la entrada
						if (ip != null && IpListEntryTable.DeleteWhere(_sqliteConnection, IpListEntryTable.IDColumn.Eq(ID)) > 0)
						{
							return (ID, ip);
						}
					}
					return null;
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Vacía todas las entradas de la lista indicada. Devuelve false si la lista no existe o no tenía entradas.
	/// </summary>
	public bool RemoveIpListEntries(long id)
	{
		lock (_lock) // Database accessors get locked
		{
			// Comprobar que existe
			if (!IpListTable.Any(_sqliteConnection, IpListTable.IDColumn.Eq(id)))
			{
				return false;
			}
			// False is also returned for an existing list that simply had no entries.
			return IpListEntryTable.DeleteWhere(_sqliteConnection, fIPLISTID.Eq(id)) > 0;
		}
	}

	internal static Guid GetFirstFixedId() => firstFixedId;

	internal static Guid GetSecondFixedId() => secondFixedId;

	internal static Guid GetThirdFixedId() => thirdFixedId;

	internal static Guid GetFourthFixedId() => fourthFixedId;

	/// <summary>
	/// Operación de base de datos que solo se aplica a ClientStateDatabase.
	/// </summary>
	private abstract class OperationBase : ILocalDatabaseOperation<ClientStateDatabase>, ILocalDatabaseOperation<LocalDatabase>
	{
		public abstract string OperationName { get; }

		public abstract Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent);

		public async Task<bool> Perform(LocalDatabase localDatabase, SqliteConnection connection, Action<string> logEvent)
		{
			// This operation only applies to this database type. Any other database reports the
			// step as not performed instead of throwing.
			if (!(localDatabase is ClientStateDatabase database))
			{
				return false;
			}
			return await Perform(database, connection, logEvent);
		}
	}

	private sealed class CreateNodeIdentityTableOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584627230);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			NodeIdentityTable.CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateSettingsTableOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584627236);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			SettingsTable.CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateLicenseCheckTableOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584624128);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			LicenseCheckTable.CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateIpListTablesOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584624067);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			IpListTable.CreateTableIfNotExists(connection);
			IpListEntryTable.CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class AddAccountWideNameColumnOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584627480);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			if (!NodeIdentityTable.GetColumns(connection).Any(b => b.Item1 == fACCOUNTWIDENAME.ColumnName))
			{
				// Rows that already exist get an empty string in the new column, so reading the
				// identity back gives an empty name rather than failing on a missing value.
				NodeIdentityTable.AlterTableAddTableColumn(connection, fACCOUNTWIDENAME, string.Empty);
			}
			return true;
		}
	}

	private sealed class AddIpListTypeColumnsOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584627397);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			if (!IpListTable.GetColumns(connection).Any(b => b.Item1 == fIPLISTHANDLER.ColumnName))
			{
				IpListTable.AlterTableAddTableColumn(connection, fIPLISTHANDLER);
			}

			// The columns are read again here so this check sees the column that may have just
			// been added above.
			if (!IpListTable.GetColumns(connection).Any(b => b.Item1 == fIPLISTKEY.ColumnName))
			{
				IpListTable.AlterTableAddTableColumn(connection, fIPLISTKEY);
			}

			// This update runs on every startup, not just when the columns are added. Writing the
			// same handler and key again each time leaves the matching rows unchanged after the
			// first run.
			var Actualizador = IpListTable.GetUpdater(connection);
			Actualizador.SetCondition(fIPLISTNAME.Eq(StringTable.GetPropertyName(-1584648587)));
			Actualizador.SetUpdateValues(
				fIPLISTHANDLER.Value(StringTable.GetPropertyName(-1584627365)),
				fIPLISTKEY.Value(StringTable.GetPropertyName(-1584627365)));
			Actualizador.Update(false);

			return true;
		}
	}

	private sealed class CreateAccountPairingTableOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584624063);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			AccountPairingTable.CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class AddAccountPairingPayloadOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584627294);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			IReadOnlyList<(string, string, bool)> Columnas = AccountPairingTable.GetColumns(connection);
			// A null column list means the table could not be inspected, and reporting false marks
			// this step as not done.
			if (Columnas == null)
			{
				return false;
			}

			var Columna = Columnas.FirstOrDefault(b => b.Item1 == fCACTIVITYTOKEN.ColumnName);
			// FirstOrDefault on a tuple list yields the all-default tuple when nothing matches, so
			// any other value means the column already exists and nothing needs altering.
			if (!Columna.Equals(default((string, string, bool))))
			{
				return true;
			}

			return AccountPairingTable.AlterTableAddTableColumn(connection, fCACTIVITYTOKEN);
		}
	}

	private sealed class AddIpListEntryCountryCodeOperation : OperationBase
	{
		public override string OperationName => StringTable.GetPropertyName(-1584627346);

		public override async Task<bool> Perform(ClientStateDatabase database, SqliteConnection connection, Action<string> logEvent)
		{
			if (!IpListEntryTable.GetColumns(connection).Any(b => b.Item1 == fIPLISTENTRYCOUNTRYCODE.ColumnName))
			{
				IpListEntryTable.AlterTableAddTableColumn(connection, fIPLISTENTRYCOUNTRYCODE);
			}
			return true;
		}
	}

	/// <summary>
	/// Entrada de una lista IP.
	/// </summary>
	public sealed class IpListEntry
	{
		private readonly long _id;
		private readonly Guid _ref;
		private readonly string _description;
		private readonly long _listId;
		private readonly IPRange _range;
		private readonly string _countryCode;

		public IpListEntry(long id, Guid @ref, string description, long listID, IPRange ip, string countryCode)
		{
			_id = id;
			_ref = @ref;
			_description = description;
			_listId = listID;
			_range = ip;
			_countryCode = countryCode;
		}

		public long GetEntryId() => _id;

		public Guid GetEntryRef() => _ref;

		public string GetDescription() => _description;

		public long GetListId() => _listId;

		public IPRange GetRange() => _range;

		public string GetCountryCode() => _countryCode;
	}

	/// <summary>
	/// Datos de una lista IP (sin sus entradas).
	/// </summary>
	public sealed class IpList
	{
		private readonly long _id;
		private readonly Guid _ref;
		private readonly GeoIPMode _type;
		private readonly string _name;
		private readonly string _managedHandler;
		private readonly string _managedKey;

		public IpList(long id, Guid @ref, GeoIPMode type, string name, string managedHandler, string managedKey)
		{
			_id = id;
			_ref = @ref;
			_type = type;
			_name = name;
			_managedHandler = managedHandler;
			_managedKey = managedKey;
		}

		public long GetListId() => _id;

		public Guid GetListRef() => _ref;

		public GeoIPMode GetListType() => _type;

		public string ListName => _name;

		public string GetManagedHandler() => _managedHandler;

		public string GetManagedKey() => _managedKey;
	}

	/// <summary>
	/// Identidad de nodo con sus certificados.
	/// </summary>
	public sealed class NodeIdentity
	{
		private readonly Guid _nodeId;
		private readonly byte[] _privateKey;
		private readonly byte[] _nodeCertificate;
		private readonly byte[] _intermediateCertificate;
		private readonly byte[] _rootCertificate;
		private readonly Guid _environmentId;
		private readonly string _accountWideName;

		public NodeIdentity(Guid nodeId, byte[] privateKey, byte[] nodeCertificate, byte[] intermediateCertificate, byte[] rootCertificate, Guid environmentId, string accountWideName)
		{
			_nodeId = nodeId;
			_privateKey = privateKey;
			_nodeCertificate = nodeCertificate;
			_intermediateCertificate = intermediateCertificate;
			_rootCertificate = rootCertificate;
			_environmentId = environmentId;
			_accountWideName = accountWideName;
		}

		public Guid GetNodeId() => _nodeId;

		public byte[] GetPrivateKey() => _privateKey;

		public byte[] GetNodeCertificate() => _nodeCertificate;

		public byte[] GetIntermediateCertificate() => _intermediateCertificate;

		public byte[] GetRootCertificate() => _rootCertificate;

		public Guid GetEnvironmentId() => _environmentId;

		public string GetAccountWideName() => _accountWideName;
	}

	/// <summary>
	/// Agrupa lo que hay que liberar tras una consulta.
	/// </summary>
	private sealed class TableScope : IDisposable, IDisposalAnchor
	{
		/// <summary>
		/// CompositeDisposable disposes everything added to it at once. Anything added after
		/// disposal is disposed immediately.
		/// </summary>
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public void Add(IDisposable disposable)
		{
			_disposables.Add(disposable);
		}

		public void Dispose()
		{
			_disposables.Dispose();
		}
	}

	/// <summary>
	/// Dto interno para mapeos desde una base de datos.
	/// </summary>
	[KeepNames]
	private class ParsedAccountPairingValues
	{
		public byte[] payload { get; set; }
		public byte[] activityToken { get; set; }
	}

	/// <summary>
	/// Dto interno para mapeos desde una base de datos.
	/// </summary>
	[KeepNames]
	private class ParsedIPListEntryValues
	{
		/// <summary>
		/// Nullable types let rows with missing values map without throwing, and the readers then
		/// filter them out.
		/// </summary>
		public long? id {get;set;}
		public Guid? @ref {get;set;}
		public string description {get;set;}
		public string ip {get;set;}
		public long? list {get;set;}
		public string countryCode {get;set;}
	}

	/// <summary>
	/// Dto interno para mapeos desde una base de datos.
	/// </summary>
	[KeepNames]
	private class ParsedIPListValues
	{
		public long? id {get;set;}
		public Guid? @ref {get;set;}
		public string type {get;set;}
		public string name {get;set;}
		public string managedHandler {get;set;}
		public string managedKey {get;set;}
	}

	/// <summary>
	/// Dto interno para mapeos desde una base de datos.
	/// </summary>
	[KeepNames]
	private class ParsedLicenseCheckValues
	{
		public byte[] payload {get;set;}
	}

	/// <summary>
	/// Dto interno para mapeos desde una base de datos.
	/// </summary>
	[KeepNames]
	private class SettingsValues
	{
		public string key {get;set;}
		public string type {get;set;}
		public string value {get;set;}
	}

	/// <summary>
	/// Tipos posibles para guardar una configuración.
	/// </summary>
	public enum SettingType { String = 0, Bool = 1, Bytes = 2 }
}
