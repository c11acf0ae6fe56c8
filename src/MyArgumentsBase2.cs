/*
 * Parses the command-line switches the tools share, loads and validates the relay INI, resolves
 * the owner and dataset codes, and fetches the dataset description from the REST API. All of this
 * happens in the constructor, in a fixed order. Subclasses add their own switches through
 * AddArgumentDictionary before parsing. They read those switches through GetArgumentValue after
 * OwnerCD, DatasetCD and JsonDataset are set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using lorrevia.com.Bridge.Common;
using lorrevia.com.UCS.Rest;
using lorrevia.com.UCS.Relay.Common;
using lorrevia.com.DTS.Json;

namespace lorrevia.com.DTS.Common {
	public abstract class MyArgumentsBase2 {
		/// <summary>
		/// UCSRelayINIを取得します。
		/// </summary>
		public INIRelayENV INIRelayENV { get; private set; }
		//========== ==========
		/// <summary>
		/// Ownerを表す、OwnerIDを取得します。
		/// </summary>
		public String OwnerID { get; private set; }
		private const string c_OwnerCD = "/oc";
		private String m_OwnerCD;
		/// <summary>
		/// Ownerを表す、OwnerCDを取得します。
		/// </summary>
		public String OwnerCD { get { return this.m_OwnerCD; } }
		private const string c_DatasetCD = "/dc";
		private string m_DatasetCD;
		/// <summary>
		/// Datasetを表す、DatasetCDを取得します。
		/// </summary>
		public string DatasetCD { get { return this.m_DatasetCD; } }
		private const string c_INIFileName = "/ini";
		private JsonDataset m_JsonDataset;
		/// <summary>
		/// Datasetを表すJsonを取得します。
		/// </summary>
		public JsonDataset JsonDataset { get { return this.m_JsonDataset; } }
		//========== ==========
		public MyArgumentsBase2() {
			// Keys are switch names and values are their defaults: /ini defaults to
			// INIRelayENV.DefaultFileName, and the others default to empty.
			Dictionary<String, String> myArgumentDictionary = new Dictionary<String, String>();
			myArgumentDictionary.Add(c_OwnerCD, string.Empty);
			myArgumentDictionary.Add(c_DatasetCD, string.Empty);
			myArgumentDictionary.Add(c_INIFileName, INIRelayENV.DefaultFileName);
			//========== MyArgumentsBase2由来の引数
			this.AddArgumentDictionary(myArgumentDictionary);
			EXEArguments myEXEArguments = new EXEArguments(myArgumentDictionary);
			// The INI is loaded and checked first because the owner default and the API connection
			// both come from it.
			this.INIRelayENV = new INIRelayENV(myEXEArguments[c_INIFileName]);
			this.INIRelayENV.CheckSetting2Throw();
			//========== 出力引数
			this.doGetOwnerCD(myEXEArguments);
			this.doGetDatasetCD(myEXEArguments);
			//========== 呼び出し先の引数
			this.GetArgumentValue(myEXEArguments);
		}
		protected virtual void AddArgumentDictionary(Dictionary<String, String> inArgumentDictionary) { }
		protected virtual void GetArgumentValue(EXEArguments inEXEArguments) { }
		//========== ==========
		private void doGetOwnerCD(EXEArguments inEXEArguments) {
			if (String.IsNullOrEmpty(inEXEArguments[c_OwnerCD])) {
				this.m_OwnerCD = this.INIRelayENV.PrimaryOwnerCD;
			} else {
				this.m_OwnerCD = inEXEArguments[c_OwnerCD];
			}
			// Check_All writes its output code back into m_OwnerCD, replacing the raw value. A
			// result other than OK becomes an argument error naming /oc and the result code.
			Code_OwnerCD.CheckResultCode tCheck = Code_OwnerCD.Check_All(this.m_OwnerCD, out this.m_OwnerCD);
			if (tCheck != Code_OwnerCD.CheckResultCode.OK) {
				throw new EXEArgumentsErrorException("Invalid " + c_OwnerCD + "(" + tCheck.ToString() + ")");
			}
			this.OwnerID = Code_OwnerCD.GetID(this.m_OwnerCD);
		}
		private void doGetDatasetCD(EXEArguments inEXEArguments) {
			String tDatasetCD = inEXEArguments[c_DatasetCD];
			if (string.IsNullOrEmpty(tDatasetCD)) {
				// The default is empty unless a subclass overrides GetDefaultDatasetCD, and an
				// empty code is still passed to Check.
				tDatasetCD = this.GetDefaultDatasetCD();
			}
			Code_DatasetCD.CheckResultCode tResultCode = Code_DatasetCD.Check(tDatasetCD, out this.m_DatasetCD);
			if (tResultCode != Code_DatasetCD.CheckResultCode.OK) {
				throw new EXEArgumentsErrorException("Invalid " + c_DatasetCD + "(" + tResultCode.ToString() + ")");
			}
			try {
				using (UCSAPIControl tUCSAPIControl = new UCSAPIControl(this.INIRelayENV, false)) {
					UCSResultInfo tUCSResultInfo = tUCSAPIControl.CallAPI_RetryControl(this.doAPI_GetDataset);
					this.m_JsonDataset = JsonDataset.GetObject(tUCSResultInfo.Content);
				}
			} catch (UCSAPIControlBadRequest tUCSAPIControlBadRequest) {
				throw new EXEArgumentsErrorException(tUCSAPIControlBadRequest.Message);
			} catch {
				throw;
			}
		}
		protected virtual string GetDefaultDatasetCD() {
			return string.Empty;
		}
		private UCSResultInfo doAPI_GetDataset(UCSRestClient inUCSRestClient) {
			// Example: owner ID X and dataset code ABC request a path ending in
			// /Owners/X/Datasets/cd@ABC. Any status other than 200 throws the result's bad-request
			// exception.
			String tRelativePath = string.Format("/dtsapi/2017-12-27/Owners/{0}/Datasets/{1}", this.OwnerID, "cd@" + this.DatasetCD);
			UCSResultInfo tUCSResultInfo = inUCSRestClient.Get(tRelativePath);
			if (tUCSResultInfo.HttpStatus != HttpStatusCode.OK) {
				throw tUCSResultInfo.UCSBadRequestException;
			}
			return tUCSResultInfo;
		}
	}
}
