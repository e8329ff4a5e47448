using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SafetyRally.Logger;
using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;
using SRODL.ClassDefinition.RecursosHumanos;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.RecursosHumanos;
namespace TELNELIO.RecursosHumanos
{
	/// <summary>
	/// Summary description for DALFuncionario.
	/// </summary>
	public class DALFuncionario:IDALFuncionario, IDALStructure
	{
		/// <summary>
		/// The record every Insert, Update and Delete acts on; it is fixed at construction, so one
		/// instance serves one employee.
		/// </summary>
		private IFuncionario pFuncionario;
		private ISRLog log;

		/// <summary>
		/// Only stores the record and the logger; no connection is opened until a method runs.
		/// </summary>
		public DALFuncionario(IFuncionario pfunc)
		{
			log=SRLogManager.GetCommonLogger();
			log.Debug("Creating object DALFuncionario");
			this.pFuncionario =pfunc;
		}

		//INSERT METHOD
		/// <summary>
		///  <para>Insere um funcionario no Servidor da Base de Dados</para> 
		///  <para>Funcionario contido em this</para>
		///  <para>Stored Procedure Use: InserirFuncionario</para>
		/// 
		/// </summary>
		public void Insert()
		{	
			SqlConnection cn=null;
			try
			{	//Open Connection
				try
				{
					// The connection comes from a shared manager and may already be open; it is
					// opened only when needed, and any failure here, including a SqlException,
					// surfaces as CannotConnectException, not DBMessage.
					cn =DALConnectionManager.GetInstance().Connection;
					if (cn.State != ConnectionState.Open) cn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}
				
				// Every value goes through DBNullValidator so that missing fields reach the
				// procedure as database nulls; the parameter names must match the procedure's own.
				SqlCommand sqlCmd=new SqlCommand("dbo.InserirFuncionario", cn);	
				sqlCmd.CommandType = CommandType.StoredProcedure;
				sqlCmd.Parameters.Add(new SqlParameter ("@nome", DBNullValidator.DBNull(pFuncionario.Nome)));
				sqlCmd.Parameters.Add(new SqlParameter ("@bi", DBNullValidator.DBNull(pFuncionario.BI)));
				sqlCmd.Parameters.Add(new SqlParameter ("@contribuinte", DBNullValidator.DBNull(pFuncionario.Contribuinte)));
				sqlCmd.Parameters.Add(new SqlParameter ("@morada", DBNullValidator.DBNull(pFuncionario.Morada)));
				sqlCmd.Parameters.Add(new SqlParameter ("@telefone", DBNullValidator.DBNull(pFuncionario.Telefone)));
				sqlCmd.Parameters.Add(new SqlParameter ("@numFuncionario",DBNullValidator.DBNull(pFuncionario.NumeroFuncionario)));
				sqlCmd.Parameters.Add(new SqlParameter ("@dataContratacao", DBNullValidator.DBNull(pFuncionario.DataContratacao)));
				// Added as ReturnValue, so the value is read after ExecuteNonQuery and is not sent
				// to the procedure.
				sqlCmd.Parameters.Add("@retValue",SqlDbType.Int);
				sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				sqlCmd.ExecuteNonQuery();
				int results=-1;	
				// The procedure's RETURN value is the outcome signal; anything other than 1 (zero
				// rows, or a code the procedure chose) is reported as NotUpdatedException rather
				// than silently accepted. The cast assumes the procedure always returns an int.
				results=(int) sqlCmd.Parameters["@retValue"].Value;
				if (results != 1)
					throw new NotUpdatedException("Funcionario");
				
				log.DebugFormat("Funcionario Insert Stored Procedure method result {0}",results);

			}
			//Mensagens de Erro da Base de Dados
			catch(SqlException sqlE)
			{
				// Only the SQL Server error number is kept, so callers see DBMessage keyed by that
				// number instead of the provider exception.
				throw new DBMessage(sqlE.Number); 
			}
			catch(Exception)
			{
				throw;
			}
			//Close Connection
			finally{
				// The connection is closed in every path, including errors, but only when it is
				// open, so a failed Open does not throw again here.
				if(cn!=null && cn.State==ConnectionState.Open)cn.Close();	
			}

		}//INSERT METHOD

		//DELETE METHOD
		/// <summary>
		///  <para> Apaga um funcionario do Servidor da Base de Dados </para> 
		///  <para> Funcionario contido em this</para>
		///  <para> Stored Procedure Use: ApagarFuncionario</para>
		/// </summary>
		public void Delete()
		{
			SqlConnection cn=null;
			try
			{	//Open Connection
				try
				{
					cn =DALConnectionManager.GetInstance().Connection;
					if (cn.State != ConnectionState.Open) cn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}
				
				SqlCommand sqlCmd=new SqlCommand("dbo.ApagarFuncionario", cn);	
				sqlCmd.CommandType = CommandType.StoredProcedure;
				// The key passed is PK_ID; in the selects it is the person's pessoaID, so the same
				// number identifies both rows.
				sqlCmd.Parameters.Add(new SqlParameter ("@ID", DBNullValidator.DBNull(this.pFuncionario.PK_ID)));
				sqlCmd.Parameters.Add("@retValue",SqlDbType.Int);
				sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;

				sqlCmd.ExecuteNonQuery();
				int results=-1;
				results=(int) sqlCmd.Parameters["@retValue"].Value;
				// A return of 1 is required here too: deleting an id that no longer exists ends in
				// NotUpdatedException.
				if (results != 1)
					throw new NotUpdatedException("Funcionario");
				
				log.Debug(String.Format("Funcionario Apagar Stored Procedure method result {0} ",results));
			}
			//Mensagens de Erro 
			catch(SqlException sqlE)
			{
				throw new DBMessage(sqlE.Number); 
			}
			catch(Exception)
			{ 	
				throw;
			}
			//Close Connection
			finally{
				if(cn!=null && cn.State==ConnectionState.Open)cn.Close();
			}
		}//DELETE METHOD


		//UPDATE METHOD
		/// <summary>
		/// <para> Actualiza um funcionario no Servidor da Base de Dados</para> 
		/// <para> Funcionario contido em this</para>
		/// <para> Stored Procedure Use: ActualizarFuncionario</para>
		/// </summary>
		public void Update()
		{	
			SqlConnection cn=null;
			try
			{	//Open Connection
				try
				{
					cn =DALConnectionManager.GetInstance().Connection;
					if (cn.State != ConnectionState.Open) cn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}
				SqlCommand sqlCmd=new SqlCommand("dbo.ActualizarFuncionario", cn);	
				sqlCmd.CommandType = CommandType.StoredProcedure;
				// Same parameters as the insert plus @id, which selects the row to change.
				sqlCmd.Parameters.Add(new SqlParameter ("@id", DBNullValidator.DBNull(this.pFuncionario.PK_ID)));
				sqlCmd.Parameters.Add(new SqlParameter ("@nome", DBNullValidator.DBNull(pFuncionario.Nome)));
				sqlCmd.Parameters.Add(new SqlParameter ("@bi", DBNullValidator.DBNull(pFuncionario.BI)));
				sqlCmd.Parameters.Add(new SqlParameter ("@contribuinte", DBNullValidator.DBNull(pFuncionario.Contribuinte)));
				sqlCmd.Parameters.Add(new SqlParameter ("@morada", DBNullValidator.DBNull(pFuncionario.Morada)));
				sqlCmd.Parameters.Add(new SqlParameter ("@telefone", DBNullValidator.DBNull(pFuncionario.Telefone)));
				sqlCmd.Parameters.Add(new SqlParameter ("@numFuncionario",DBNullValidator.DBNull(pFuncionario.NumeroFuncionario)));
				sqlCmd.Parameters.Add(new SqlParameter ("@dataContratacao", DBNullValidator.DBNull(pFuncionario.DataContratacao)));
				sqlCmd.Parameters.Add("@retValue",SqlDbType.Int);
				sqlCmd.Parameters["@retValue"].Direction = ParameterDirection.ReturnValue;
				sqlCmd.ExecuteNonQuery();
				int results=-1;
				results=(int) sqlCmd.Parameters["@retValue"].Value;
				if (results != 1)
					throw new NotUpdatedException("Funcionario");
				
				log.DebugFormat("Funcionario Actualizar Stored procedure method result {0}",results);

			}
			//Mensagens de Erro de Base de Dados 
			catch(SqlException sqlE)
			{
				throw new DBMessage(sqlE.Number); 
			}
			catch(Exception)
			{	
				throw;
			}
			//Close Connection
			finally{
				if(cn!=null && cn.State==ConnectionState.Open)cn.Close();	
			}

		}//UPDATE METHOD

		//Returns All funcionarios objects from database
		/// <summary>
		/// <para>Obtem todos os Funcionarios do Servidor da Base de Dados.</para>
		/// <para>Select INLINE;</para>
		/// </summary>
		/// <returns>Devolve um ArrayList de IFuncionario</returns> 
		public ArrayList GetAllObjects()
		{
			SqlConnection cn=null;
			// Created before the query so an empty table returns an empty list, never null.
			ArrayList ret=new ArrayList();
			try
			{
				try
				{
					cn=DALConnectionManager.GetInstance().Connection;
					if (cn.State != ConnectionState.Open) cn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}
				
				// The column order here fixes the ordinals read below (0 id through 7 hiring
				// date); changing one means changing the other. Only persons with a matching
				// Funcionario row are returned.
				SqlCommand sqlCmd=new SqlCommand("SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], F.[numFuncionario], F.[dataContratacao] FROM Funcionario F,Pessoa P WHERE F.PessoaID = P.PessoaID",cn);
				SqlDataReader reader=sqlCmd.ExecuteReader();
				// Fields are read through SmartDataReader rather than the raw reader; the reader
				// itself is not closed here, and closing the connection ends it.
				SmartDataReader sr=new SmartDataReader(reader);
				while(sr.Read())
				{
					IFuncionario tmp=new Funcionario();
					tmp.PK_ID=sr.GetInt32(0);
					tmp.Nome=sr.GetString(1);
					tmp.BI=sr.GetString(2);
					tmp.Contribuinte=sr.GetString(3);
					tmp.Morada=sr.GetString(4);
					tmp.Telefone=sr.GetString(5);
					tmp.NumeroFuncionario=sr.GetString(6);
					tmp.DataContratacao=sr.GetDateTime(7);
					ret.Add(tmp);
				}
				log.Debug(String.Format("Returnig {0} Funcionario",ret.Count));
			}
			//Mensagens de Erro de Base de Dados 
			catch(SqlException sqlE)
			{
				throw new DBMessage(sqlE.Number); 
			}
			catch(Exception)
			{
				throw;
			}
			//Close Connection
			finally{
				if(cn!=null && cn.State==ConnectionState.Open)cn.Close();
			}
			return ret;
		}//GetAllObjects


		//GET funcionario by ID
		/// <summary>
		/// <para>Obtem um Funcionario do Servidor da Base de Dados</para>
		/// <para>Select INLINE;</para> 
		/// </summary>
		/// <param name="FuncionarioID">ID do Funcionario</param>
		public IFuncionario GetFuncionarioByID(int FuncionarioID)
		{

			SqlConnection cn=null;
			IFuncionario ret=null;
			try
			{
				try
				{
					cn=DALConnectionManager.GetInstance().Connection;
					if (cn.State != ConnectionState.Open) 
						cn.Open();
				}
				catch(Exception e)
				{
					throw new CannotConnectException(e);
				}

				// Same column list and ordinals as GetAllObjects, filtered by a parameter rather
				// than concatenated text.
				SqlCommand sqlCmd=new SqlCommand("SELECT P.[pessoaID], P.[nome], P.[bi], P.[contribuinte], P.[morada], P.[telefone], F.[numFuncionario], F.[dataContratacao] FROM Funcionario F,Pessoa P WHERE F.PessoaID = P.PessoaID and P.PessoaID = @ID",cn);
				sqlCmd.Parameters.AddWithValue("@ID",FuncionarioID);
				
				SqlDataReader reader=sqlCmd.ExecuteReader();
				SmartDataReader sr=new SmartDataReader(reader);
				// Only the first row is used; with no match the method returns null, so callers
				// must check for it.
				if(sr.Read()){
					ret=new Funcionario();
					ret.PK_ID=sr.GetInt32(0);
					ret.Nome=sr.GetString(1);
					ret.BI=sr.GetString(2);
					ret.Contribuinte=sr.GetString(3);
					ret.Morada=sr.GetString(4);
					ret.Telefone=sr.GetString(5);
					ret.NumeroFuncionario=sr.GetString(6);
					ret.DataContratacao=sr.GetDateTime(7);
					log.DebugFormat("Returnig Funcionario {0} ",ret.Nome);
				}
				else
					log.Debug("Funcionario Not Found");

			}
			//Mensagens de Erro de Base de Dados 
			catch(SqlException sqlE)
			{
				throw new DBMessage(sqlE.Number); 
			}
			catch(Exception)
			{	
				throw;
			}
			//Close Connection
			finally
			{
				if(cn!=null && cn.State==ConnectionState.Open)
					cn.Close();
			}
			//return instance
			return ret;
		}//GetFuncionarioByID


	}//class
}//namespace
