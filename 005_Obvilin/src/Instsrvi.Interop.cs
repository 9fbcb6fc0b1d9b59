/*
 * Declares the Windows Installer (msi) functions that managed code calls through platform invoke.
 * They cover product and feature queries, installs and repairs, package and database handles,
 * views, records and summary information. No method here has a body: each call goes straight to
 * the native library and reports its status through the return value rather than by throwing.
 * Handles come back as IntPtr and stay open until passed to MsiCloseHandle. A database read
 * follows this order: open the database, open a view, execute it, fetch repeatedly, read the
 * record fields, then close the view and every handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;

/// <summary>
/// Demands unmanaged-code permission from every caller on the stack before any member runs; on
/// runtimes that do not enforce code access security this attribute has no effect.
/// </summary>
[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
internal sealed class MsiNativeMethods
{
    /// <summary>
    /// CharSet.Auto lets the marshaler pick the wide or ANSI export of each function and convert
    /// strings to match; on Windows NT-based systems it binds the W entry points, so strings travel
    /// as UTF-16.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiAdvertiseProduct(string szPackagePath, string szScriptfilePath, string szTransforms, ushort wLanguage);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiAdvertiseProductEx(string szPackagePath, string szScriptfilePath, string szTransforms, ushort wLanguage, MSIASSIGNMENTTYPE dwPlatform, MSIADVERTISEOPTIONFLAGS dwOptions);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiApplyPatch(string szPatchPackage, string szInstallPackage, MSIINSTALLTYPE eInstallType, string szCommandLine);

    /// <summary>
    /// Returns how many handles were still open when it ran, so a nonzero result after normal
    /// cleanup means some handle was never closed.
    /// </summary>
    [DllImport("msi")]
    public static extern uint MsiCloseAllHandles();

    /// <summary>
    /// Every handle obtained from the open, view, fetch, record and summary calls must be closed
    /// exactly once here; closing a writable database handle without a prior MsiDatabaseCommit
    /// discards its changes.
    /// </summary>
    [DllImport("msi")]
    public static extern MSIDBERROR MsiCloseHandle(IntPtr hAny);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiCollectUserInfo(string szProduct);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiConfigureFeature(string szProduct, string szFeature, InstallerResult eInstallState);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiConfigureProduct(string szProduct, INSTALLLEVEL iInstallLevel, InstallerResult eInstallState);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiConfigureProductEx(string szProduct, INSTALLLEVEL iInstallLevel, InstallerResult eInstallState, string szCommandLine);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnableLog(INSTALLLOGMODE dwLogMode, string szLogFile, INSTALLLOGATTRIBUTES dwLogAttributes);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumClients(string szComponent, uint iProductIndex, string lpProductBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumComponentQualifiers(string szComponent, uint iIndex, string lpQualifierBuf, ref uint pcchQualifierBuf, string lpApplicationDataBuf, ref int pcchApplicationDataBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumComponents(uint iComponentIndex, string lpComponentBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumFeatures(string szProduct, uint iFeatureIndex, string lpFeatureBuf, string lpParentBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumPatches(string szProduct, uint iPatchIndex, string lpPatchBuf, string lpTransformsBuf, ref uint pcchTransformsBuf);

    /// <summary>
    /// Enumerates by index: start at 0 and add one per call until the return value stops signalling
    /// success. lpProductBuf needs room for 39 characters, which is a 38-character braced GUID plus
    /// the terminator.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumProducts(uint iProductIndex, StringBuilder lpProductBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint iProductIndex, string lpProductBuf);

    /// <summary>
    /// Returns an install state rather than an error code; pcchBuf follows the same in/out size
    /// rule as the other buffer calls, so a too-small buffer yields a more-data state and the
    /// required length.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallerResult MsiGetComponentPath(string szProduct, string szComponent, StringBuilder lpPathBuf, ref uint pcchBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetFeatureInfo(IntPtr hProduct, string szFeature, out MSIINSTALLCONTEXT lpAttributes, StringBuilder lpTitleBuf, ref uint pcchTitleBuf, StringBuilder lpHelpBuf, ref uint pcchHelpBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetFeatureUsage(string szProduct, string szFeature, out uint pdwUseCount, out ushort pwDateUsed);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetFileVersion(string szFilePath, StringBuilder lpVersionBuf, ref uint pcchVersionBuf, StringBuilder lpLangBuf, ref uint pcchLangBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetPatchInfo(string szPatchCode, string szAttribute, StringBuilder lpValueBuf, ref uint pcchValueBuf);

    /// <summary>
    /// lpBuf38 must have a capacity of at least 39 characters, because the product code comes back
    /// as a 38-character braced GUID followed by a terminator.
    /// </summary>
    [DllImport("msi", EntryPoint = "MsiGetProductCode", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetProductCode(string szComponent, StringBuilder lpBuf38);

    /// <summary>
    /// pcchValueBuf is in/out. On entry it holds the buffer capacity in characters; on return it
    /// holds the length written, without the terminator. If the value does not fit, the call
    /// reports more data and sets the needed length, so the caller retries with that length plus
    /// one. Example: for a 50-character value and a 40-character buffer, the retry uses 51.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref uint pcchValueBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetProductInfoFromScript(string szScriptPath, string szProduct, ref ushort plLanguage, ref uint plVersion, string lpNameBuf, ref uint pcchNameBuf, string lpPackageBuf, ref uint pcchPackageBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetProductProperty(IntPtr hProduct, string szProperty, string lpValueBuf, ref uint pcchValueBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetShortcutTarget(string szShortcutPath, string szProductCode, string szFeatureID, string szComponentCode);

    /// <summary>
    /// Returns a USERINFOSTATE instead of an error code; each of the three buffer and length pairs
    /// follows the in/out size rule on its own.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern USERINFOSTATE MsiGetUserInfo(string szProduct, StringBuilder lpUserNameBuf, ref uint pcchUserNameBuf, StringBuilder lpOrgNameBuf, ref uint pcchOrgNameBuf, StringBuilder lpSerialBuf, ref uint pcchSerialBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiInstallMissingComponent(string szProduct, string szComponent, InstallerResult eInstallState);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiInstallMissingFile(string szProduct, string szFile);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiInstallProduct(string szPackagePath, string szCommandLine);

    /// <summary>
    /// The out bool is marshaled from a four-byte native BOOL by default, so any nonzero native
    /// value arrives as true.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiIsProductElevated(string szProduct, out bool pfElevated);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallerResult MsiLocateComponent(string szComponent, StringBuilder lpPathBuf, ref uint pdwLength);

    /// <summary>
    /// The handle returned in hProduct is an install session handle, the kind the hInstall
    /// parameters below expect; it must be closed with MsiCloseHandle.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiOpenPackage(string szPackagePath, out IntPtr hProduct);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiOpenPackageEx(string szPackagePath, MSIOPENPACKAGEFLAGS dwOptions, out IntPtr hProduct);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiOpenProduct(string szProduct, out IntPtr hProduct);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern uint MsiProvideAssembly(string szAssemblyName, string szAppContext, uint dwInstallMode, MSIASSEMBLY_MSIASSEMBLYINFO AssemblyInfo, string lpPathBuf, ref int pcchPathBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern uint MsiProvideComponent(string szProduct, string szFeature, string szComponent, uint dwInstallMode, string lpPathBuf, ref int pcchPathBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiProvideQualifiedComponent(string szCategory, string szQualifier, uint dwInstallMode, string lpPathBuf, ref int pcchPathBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiProvideQualifiedComponentEx(string szCategory, string szQualifier, uint dwInstallMode, string szProduct, uint dwUnused1, uint dwUnused2, string lpPathBuf, ref int pcchPathBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallerResult MsiQueryFeatureState(string szProduct, string szFeature);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallerResult MsiQueryProductState(string szProduct);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiReinstallFeature(string szProduct, string szFeature, REINSTALLMODE dwReinstallMode);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiReinstallProduct(string szProduct, REINSTALLMODE eReinstallMode);

    /// <summary>
    /// Returns the handler that was registered before, so it can be put back later. The delegate is
    /// passed as a raw function pointer, so managed code must keep a reference to it for as long as
    /// it stays registered; otherwise the garbage collector may reclaim it while native code still
    /// calls it. dwMessageFilter chooses which message types reach the handler.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallUIHandler MsiSetExternalUI([MarshalAs(UnmanagedType.FunctionPtr)] InstallUIHandler puiHandler, INSTALLLOGMODE dwMessageFilter, IntPtr pvContext);

    /// <summary>
    /// Returns the previous UI level so it can be restored; phWnd is in/out and receives the
    /// previous owner window.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern INSTALLUI_HANDLER MsiSetInternalUI(INSTALLUI_HANDLER dwUILevel, ref IntPtr phWnd);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSourceListAddSource(string szProduct, string szUserName, uint dwReserved, string szSource);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSourceListClearAll(string szProduct, string szUserName, uint dwReserved);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSourceListForceResolution(string szProduct, string szUserName, uint dwReserved);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallerResult MsiUseFeature(string szProduct, string szFeature);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern InstallerResult MsiUseFeatureEx(string szProduct, string szFeature, INSTALLMODE dwInstallMode, uint dwReserved);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiVerifyPackage(string szPackagePath);

    /// <summary>
    /// The new record holds cParams numbered fields plus field 0. A zero return means no record was
    /// created, and a nonzero handle must be closed after use.
    /// </summary>
    [DllImport("msi")]
    public static extern IntPtr MsiCreateRecord(uint cParams);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiCreateTransformSummaryInfo(IntPtr hDbOriginal, IntPtr hDbReference, string szTransformFile, MSITRANSFORM_ERROR iErrorConditions, MSITRANSFORM_VALIDATE iValidation);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseApplyTransform(IntPtr hDb, string szTransformFile, MSITRANSFORM_ERROR iErrorConditions);

    /// <summary>
    /// Changes made through a database opened for writing persist only if this commit runs before
    /// the handle is closed.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseCommit(IntPtr hDb);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseExport(IntPtr hDatabase, string szTable, string szFolder, string szFilename);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseGenerateTransform(IntPtr hDb, IntPtr hDbReference, string szTransformFile, int iReserved1, int iReserved2);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseGetPrimaryKeys(IntPtr hDatabase, string szTableName, out IntPtr phRecord);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseImport(IntPtr hDatabase, string szFolderPath, string szFilename);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSICONDITION MsiDatabaseIsTablePersistent(IntPtr hDatabase, string szTableName);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseMerge(IntPtr hDatabase, IntPtr hDatabaseMerge, string szTableName);

    /// <summary>
    /// The view returned here is not run until MsiViewExecute; pass IntPtr.Zero as the record there
    /// when the query has no parameter markers.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiDoAction(IntPtr hInstall, string szAction);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnableUIPreview(IntPtr hDatabase, out IntPtr phPreview);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiEnumComponentCosts(IntPtr hInstall, string szComponent, uint dwIndex, InstallerResult iState, string lpDriveBuf, ref uint pcchDriveBuf, out int piCost, out int piTempCost);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSICONDITION MsiEvaluateCondition(IntPtr hInstall, string szCondition);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiFormatRecord(IntPtr hInstall, IntPtr hRecord, string szResultBuf, ref uint pcchResultBuf);

    /// <summary>
    /// Returns a separate database handle for the session, or zero on failure; the caller must
    /// close it apart from the session handle.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern IntPtr MsiGetActiveDatabase(IntPtr hInstall);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetComponentState(IntPtr hInstall, string szComponent, out InstallerResult piInstalled, out InstallerResult piAction);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBSTATE MsiGetDatabaseState(IntPtr hDatabase);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetFeatureCost(IntPtr hInstall, string szFeature, MSICOSTTREE iCostTree, InstallerResult iState, out int piCost);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetFeatureState(IntPtr hInstall, string szFeature, out InstallerResult piInstalled, out InstallerResult piAction);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetFeatureValidStates(IntPtr hInstall, string szFeature, out FEATUREVALIDSTATES lpInstallStates);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern ushort MsiGetLanguage(IntPtr hInstall);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern IntPtr MsiGetLastErrorRecord();

    /// <summary>
    /// Returns the mode flag directly as a marshaled BOOL rather than a status code, so a failure
    /// cannot be told apart from false.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern bool MsiGetMode(IntPtr hInstall, MSIRUNMODE eRunMode);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetProperty(IntPtr hInstall, string szName, StringBuilder lpValueBuf, ref uint pcchValueBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetSourcePath(IntPtr hInstall, string szFolder, string szPathBuf, ref uint pcchPathBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetSummaryInformation(IntPtr hDatabase, string szDatabasePath, uint uiUpdateCount, out IntPtr phSummaryInfo);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiGetTargetPath(IntPtr hInstall, string szFolder, string szPathBuf, ref uint pcchPathBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiOpenDatabase(string szDatabasePath, OpenFlags szPersist, out IntPtr phDatabase);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiPreviewBillboard(IntPtr hPreview, string szControlName, string szBillboard);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiPreviewDialog(IntPtr hPreview, string szDialogName);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern int MsiProcessMessage(IntPtr hInstall, INSTALLMESSAGE eMessageType, IntPtr hRecord);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiRecordClearData(IntPtr hRecord);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern uint MsiRecordDataSize(IntPtr hRecord, uint iField);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern uint MsiRecordGetFieldCount(IntPtr hRecord);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

    /// <summary>
    /// Record fields are numbered from 1, and field 0 holds the format template. pcchValueBuf
    /// follows the in/out size rule, so a short StringBuilder gets a more-data status and the
    /// required length.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern bool MsiRecordIsNull(IntPtr hRecord, uint iField);

    /// <summary>
    /// pcbDataBuf is in/out in bytes. On entry it holds the array size; on return it holds the
    /// count copied, and repeated calls continue through the stream in chunks until fewer bytes
    /// come back.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiRecordReadStream(IntPtr hRecord, uint iField, [Out] byte[] szDataBuf, ref uint pcbDataBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiRecordSetInteger(IntPtr hRecord, uint iField, int iValue);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiRecordSetStream(IntPtr hRecord, uint iField, string szFilePath);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSequence(IntPtr hInstall, string szTable, int iSequenceBias);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetComponentState(IntPtr hInstall, string szComponent, InstallerResult iState);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetFeatureAttributes(IntPtr hInstall, string szFeature, MSIINSTALLCONTEXT dwAttributes);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetFeatureState(IntPtr hInstall, string szFeature, InstallerResult iState);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetInstallLevel(IntPtr hInstall, int iInstallLevel);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetMode(IntPtr hInstall, MSIRUNMODE eRunMode, bool fState);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetProperty(IntPtr hInstall, string szName, string szValue);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSetTargetPath(IntPtr hInstall, string szFolder, string szFolderPath);

    /// <summary>
    /// puiDataType tells which of the three outputs is meaningful: the integer, the file time or
    /// the string. The other two should be ignored for that property.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSummaryInfoGetProperty(IntPtr hSummaryInfo, uint uiProperty, out MSI_SUMMARYINFO_PROPERTIES puiDataType, out int piValue, out MsiFileTime pftValue, StringBuilder szValueBuf, ref int pcchValueBuf);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSummaryInfoGetPropertyCount(IntPtr hSummaryInfo, out int puiPropertyCount);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSummaryInfoPersist(IntPtr hSummaryInfo);

    /// <summary>
    /// Only the value that matches uiDataType is stored, but ftValue is still passed by reference
    /// on every call, so a file-time variable is needed even for integer or string properties.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiSummaryInfoSetProperty(IntPtr hSummaryInfo, uint uiProperty, MSI_SUMMARYINFO_PROPERTIES uiDataType, int iValue, ref MsiFileTime ftValue, string szValue);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiVerifyDiskSpace(IntPtr hInstall);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiViewClose(IntPtr hView);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiViewExecute(IntPtr hView, IntPtr hRecord);

    /// <summary>
    /// Each successful fetch writes a new record handle into hRecord, and the caller must close it.
    /// The loop stops when the call no longer returns success, which marks the end of the result
    /// rows.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiViewFetch(IntPtr hView, ref IntPtr hRecord);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiViewGetColumnInfo(IntPtr hView, MSICOLINFO eColumnInfo, out IntPtr phRecord);

    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIVIEWERROR MsiViewGetError(IntPtr hView, string szColumnNameBuffer, ref uint pcchBuf);

    /// <summary>
    /// The record must come from a fetch on the same view for modes that update or delete existing
    /// rows.
    /// </summary>
    [DllImport("msi", CharSet = CharSet.Auto)]
    public static extern MSIDBERROR MsiViewModify(IntPtr hView, MSIMODIFY eModifyMode, IntPtr hRecord);

    /// <summary>
    /// ExactSpelling with CharSet.Unicode binds only the wide export, with no name probing. dwIndex
    /// counts up from 0 on consecutive calls; szSid and pcchSid follow the in/out size rule.
    /// </summary>
    [DllImport("msi.dll", EntryPoint = "MsiEnumProductsExW", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern uint MsiEnumProductsExW(string szProductCode, string szUserSid, uint dwContext, uint dwIndex, StringBuilder szInstalledProductCode, out uint pdwInstalledContext, StringBuilder szSid, ref uint pcchSid);

    /// <summary>
    /// The private constructor stops instances from being created; the sealed class only groups the
    /// static extern declarations.
    /// </summary>
    private MsiNativeMethods()
    {
    }
}
