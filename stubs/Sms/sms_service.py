# Stands in for the Alibaba Cloud (SendSms, SendSmsVerifyCode) and Tencent Cloud (SendSms) SMS services, on 127.0.0.1.
"""Usage: python3 sms_service.py [PORT]   (default 5080)

POST / answers a send: an Alibaba form with Action, or Tencent JSON with the X-TC-Action header.
GET /messages lists the messages kept, as JSON.
"""
import json
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

# The templates registered with the provider, and the names of the parameters each takes.
TEMPLATES = {"SMS_100001": ["code"], "SMS_100002": ["code", "min"], "100003": ["1", "2"]}
# One answer per check, in the order checked, then success.
ALIBABA = ["InvalidAccessKeyId.NotFound", "isv.SMS_SIGNATURE_ILLEGAL", "isv.SMS_TEMPLATE_ILLEGAL",
           "isv.MOBILE_NUMBER_ILLEGAL", "isv.TEMPLATE_PARAMS_ILLEGAL", "OK"]
TENCENT = ["AuthFailure.SecretIdNotFound", "FailedOperation.SignatureIncorrectOrUnapproved",
           "FailedOperation.TemplateIncorrectOrUnapproved", "InvalidParameterValue.IncorrectPhoneNumber",
           "FailedOperation.TemplateParamSetNotMatchApprovedTemplate", "Ok"]
TEXTS = ["The access key is missing.", "The sign name is empty.", "The template is unknown.",
         "The phone number is not 5 to 15 digits.", "The parameters are not those the template takes.", "OK"]
messages = []


def check(codes, key, sign, template, phone, params, message):
    failed = [not key, not sign, template not in TEMPLATES, not re.fullmatch(r"\+?\d{5,15}", phone or ""),
              sorted(params) != TEMPLATES.get(template)]
    i = failed.index(True) if any(failed) else 5
    if i == 5:
        messages.append(message)
    return codes[i], TEXTS[i]


class Handler(BaseHTTPRequestHandler):
    def answer(self, reply):
        data = json.dumps(reply).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/messages":
            self.answer(messages)
        else:
            self.send_error(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"])).decode()
        action = self.headers.get("X-TC-Action")
        if action:
            req = json.loads(body)
            key = self.headers.get("Authorization", "").partition("Credential=")[2]
            params = [str(i + 1) for i in range(len(req["TemplateParamSet"] or []))]
            statuses = []
            for phone in req["PhoneNumberSet"]:
                code, text = check(TENCENT, key, req["SignName"], req["TemplateId"], phone, params,
                                   dict(req, Action=action, PhoneNumberSet=[phone]))
                statuses.append({"PhoneNumber": phone, "Code": code, "Message": text})
            self.answer({"Response": {"SendStatusSet": statuses}})
        else:
            req = {k: v[0] for k, v in parse_qs(body).items()}
            phone = req.get("PhoneNumbers", req.get("PhoneNumber"))
            code, text = check(ALIBABA, req.get("AccessKeyId"), req.get("SignName"), req.get("TemplateCode"), phone,
                               list(json.loads(req.get("TemplateParam", "{}"))), req)
            self.answer({"Code": code, "Message": text})


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5080), Handler).serve_forever()
