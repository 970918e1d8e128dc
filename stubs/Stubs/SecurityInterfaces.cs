// Stand-in for the security library (not served here): the service interface, the audit enums with the
// values the module uses, and the no-security service the start installs: every access allowed, every
// boolean policy off, each audit event written as one line to the console.
using System;
using System.Collections.Generic;

namespace SecurityInterfaces
{
    public enum AuditEventId
    {
        NDOV2_AuditTrail_Data_Import_Export,
        NDOV2_AuditTrail_Electronic_Signature_Failure
    }

    public enum AuditEventCategory
    {
        Review,
        Import,
        Signature
    }

    public enum AuditEventSeverity
    {
        Informational
    }

    public interface ISecurityService
    {
        bool IsAccessAllowed(string accessName);
        bool GetBooleanPolicyValue(string policyName);
        void AddAuditEvent(AuditEventId id, AuditEventCategory category, AuditEventSeverity severity, List<string> details, string description, Guid objectId, string objectType);
    }

    public class NoSecurityService : ISecurityService
    {
        public bool IsAccessAllowed(string accessName) => true;

        public bool GetBooleanPolicyValue(string policyName) => false;

        public void AddAuditEvent(AuditEventId id, AuditEventCategory category, AuditEventSeverity severity, List<string> details, string description, Guid objectId, string objectType)
        {
            Console.WriteLine($"AUDIT {DateTime.Now:s} {id} {category} {severity} {objectType} {objectId}: {string.Join(" | ", details)} {description}");
        }
    }
}
