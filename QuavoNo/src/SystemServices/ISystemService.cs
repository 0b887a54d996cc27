namespace QuavoNo.SystemServices {
    using System;
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FaultType", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
    public enum FaultType : int {
        // 消息
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Notification = 0,
        // 警告
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warnning = 1,
        // 异常
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SystemServices.ISystemService")]
    public interface ISystemService {
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISystemService/GetMembershipScope", ReplyAction="http://tempuri.org/ISystemService/GetMembershipScopeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="http://tempuri.org/ISystemService/GetMembershipScopeFaultInfoFault", Name="FaultInfo", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
        System.IAsyncResult BeginGetMembershipScope(string userName, UserContext context, System.AsyncCallback callback, object asyncState);
        
        /// <summary>
        /// 取得用户有权限进入的功能(模块/功能组/功能)
        /// </summary>
        MembershipScopeView EndGetMembershipScope(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISystemService/SendErrorMail", ReplyAction="http://tempuri.org/ISystemService/SendErrorMailResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="http://tempuri.org/ISystemService/SendErrorMailFaultInfoFault", Name="FaultInfo", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
        System.IAsyncResult BeginSendErrorMail(UserContext context, string title, string message, System.AsyncCallback callback, object asyncState);
        
        void EndSendErrorMail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISystemService/GetPageFullURLByUserName", ReplyAction="http://tempuri.org/ISystemService/GetPageFullURLByUserNameResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="http://tempuri.org/ISystemService/GetPageFullURLByUserNameFaultInfoFault", Name="FaultInfo", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
        System.IAsyncResult BeginGetPageFullURLByUserName(string userName, string pageCode, string openParams, bool isAutoLogin, bool isRootOrg, UserContext context, System.AsyncCallback callback, object asyncState);
        
        /// <summary>
        /// 根据功能编码获取该功能的完整URL
        /// </summary>
        /// <returns>返回功能完整URL，包含功能访问地址、传递参数等</returns>
        string EndGetPageFullURLByUserName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISystemService/GetPageFullURL", ReplyAction="http://tempuri.org/ISystemService/GetPageFullURLResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="http://tempuri.org/ISystemService/GetPageFullURLFaultInfoFault", Name="FaultInfo", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
        System.IAsyncResult BeginGetPageFullURL(string pageCode, string openParams, bool isAutoLogin, bool isRootOrg, UserContext context, System.AsyncCallback callback, object asyncState);
        
        /// <summary>
        /// 根据功能编码获取该功能的完整URL
        /// </summary>
        /// <returns>返回功能完整URL，包含功能访问地址、传递参数等</returns>
        string EndGetPageFullURL(System.IAsyncResult result);
    }
}
