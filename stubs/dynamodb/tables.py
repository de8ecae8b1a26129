# Stand-in for the cloud DynamoDB: waits until the moto server answers, then creates Pursuit's tables with
# the keys and local secondary indexes of Pursuit.Cloud/DynamoDBSchema/* and the
# tables and indexes CloudStore queries. Tables that exist are left as they are.
#   python3 tables.py ENDPOINT SERVER_PID
import os
import sys
import time

import boto3
import botocore.exceptions

PREFIX = "Gartevan_Dev."

# table: (hash key, range key or None, local secondary index (name, key, type) or None)
TABLES = {
    "Account": (("Own", "S"), None, None),
    "Client": (("Own", "S"), ("ID", "N"), None),
    "Changeset": (("Own", "S"), ("ID", "N"), ("Own-Cr-index", "Cr", "S")),
    "Node": (("Own", "S"), ("ID", "S"), ("Own-CsN-index", "CsN", "N")),
    "Node_Relation": (("Own", "S"), ("ID", "S"), ("Own-CsN-index", "CsN", "N")),
    "Node_Episode": (("Own", "S"), ("ID", "S"), ("Own-CsN-index", "CsN", "N")),
    "Node_Clip": (("Own", "S"), ("ID", "S"), ("Own-CsN-index", "CsN", "N")),
}


def alive(pid):
    try:
        os.kill(pid, 0)
        return True
    except OSError:
        return False


def main():
    endpoint, pid = sys.argv[1], int(sys.argv[2])
    db = boto3.client("dynamodb", endpoint_url=endpoint, region_name="us-west-2")

    deadline = time.time() + 60
    while True:
        try:
            existing = set(db.list_tables()["TableNames"])
            break
        except botocore.exceptions.EndpointConnectionError:
            if not alive(pid) or time.time() > deadline:
                sys.exit("dynamodb stand-in did not start at %s (see its log in /tmp)" % endpoint)
            time.sleep(0.2)

    for name, (hash_key, range_key, index) in TABLES.items():
        if PREFIX + name in existing:
            continue
        attributes = {hash_key[0]: hash_key[1]}
        schema = [{"AttributeName": hash_key[0], "KeyType": "HASH"}]
        if range_key:
            attributes[range_key[0]] = range_key[1]
            schema.append({"AttributeName": range_key[0], "KeyType": "RANGE"})
        args = {}
        if index:
            attributes[index[1]] = index[2]
            args["LocalSecondaryIndexes"] = [{
                "IndexName": index[0],
                "KeySchema": [{"AttributeName": hash_key[0], "KeyType": "HASH"},
                              {"AttributeName": index[1], "KeyType": "RANGE"}],
                "Projection": {"ProjectionType": "ALL"},
            }]
        db.create_table(
            TableName=PREFIX + name,
            AttributeDefinitions=[{"AttributeName": k, "AttributeType": t} for k, t in attributes.items()],
            KeySchema=schema,
            BillingMode="PAY_PER_REQUEST",
            **args)
        print("created table " + PREFIX + name)


if __name__ == "__main__":
    main()
